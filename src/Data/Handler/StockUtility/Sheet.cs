using System;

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
    /// 单据明细：条码，数量，价格
    /// </summary>
    public class SheetDetail
    {
        public string barcode;
        public decimal qty;
        public decimal price;
    }
}
