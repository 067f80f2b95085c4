/*
 * Transfer objects for stock sheets: a header and detail lines, where the detail price is settled
 * after deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace RENVILIN.Data.Handler.StockUtility
{
    /// <summary>
    /// 单据表头
    /// </summary>
    public class SheetMaster
    {
        public string sheet_no;
        public string branch_no;
        public string sup_no;
        public string oper_no;
        public DateTime oper_time;
    }

    /// <summary>
    /// 单据明细：条码，数量，价格（与账户缓存同一规则：in_price 优先，其次 out_price，否则 price）
    /// </summary>
    public class SheetDetail
    {
        public string barcode;
        public decimal qty;
        public decimal price;
        public decimal? in_price;
        public decimal? out_price;

        /// <summary>
        /// Runs after a serializer fills the object. Price takes in_price if present, else
        /// out_price, else the price that was sent, so in_price 3 with price 5 ends as 3.
        /// </summary>
        [OnDeserialized]
        void TakePrice(StreamingContext context) => price = in_price ?? out_price ?? price;
    }
}
