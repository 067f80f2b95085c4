/*
 * Holds one shared handler instance per data area in public static fields, created when the type
 * initializes. Controllers call them directly, for example Handler.GoodsHandler, so every request
 * uses the same object. Because the fields are not readonly, assigning one replaces that handler
 * for all later callers.
 */
using RENVILIN.Data.Handler;
using RENVILIN.Data.Handler.AnalysisReportUtility;
using RENVILIN.Data.Handler.MembershipUtility;
using RENVILIN.Data.Handler.PayReportUtility;
using RENVILIN.Data.Handler.SaleReportUtility;
using RENVILIN.Data.Handler.StockUtility;
using RENVILIN.Data.Handler.TigerHandler;
using RENVILIN.Data.Handler.TransactionUtility;
using RENVILIN.Data.Source;

namespace RENVILIN.eProgram.Service.DataController
{
    public class Handler
    {
        public static ITransactionHandler TransactionHandler = new TransactionHandler();

        public static IGoodsHandler GoodsHandler = new GoodsHandler();

        /// <summary>
        /// SocketHandler holds the StockHandler instance behind IStockHandler.
        /// </summary>
        public static IStockHandler SocketHandler = new StockHandler();

        public static ISupcustHandler SupcustHandler = new SupcustHandler();

        public static IOtherHandler otherHandler = new OtherHandler();

        public static IClassifyHandler classifyHandler = new ClassifyHandler();

        public static IPayReport PayReport = new PayReport();

        public static IScaleHandler ScaleHandler = new ScaleHandler();

        public static ISaleReport SaleReportHandler = new SaleReport();

        public static IConsumerAnalysisReport consumerAnalysisReport = new ConsumerAnalysisReport();
        /// <summary>
        /// Unlike the other fields, this one is typed as the concrete MembershipCoupons class
        /// rather than an interface.
        /// </summary>
        public static MembershipCoupons membershipCoupons = new MembershipCoupons();
    }
}
