/*
 * Saves label-printing and handheld-scanner detail lists as sheets through StockHandler.SaveSheet,
 * under kinds LP and PD. The header holds only the current time, and stock is not changed.
 */
using System;
using System.Collections.Generic;
using RENVILIN.Data.Handler.StockUtility;

namespace RENVILIN.Data.Handler
{
    /// <summary>
    /// 标签打印明细
    /// </summary>
    public class Label : SheetDetail
    {
    }

    /// <summary>
    /// 盘点机数据明细
    /// </summary>
    public class PdaData : SheetDetail
    {
    }

    public interface IOtherHandler
    {
        string SyncPrintLable(IDataSource source, List<Label> labels);
        string SyncPDA(IDataSource source, List<PdaData> rows);
    }

    public class OtherHandler : IOtherHandler
    {
        public string SyncPrintLable(IDataSource source, List<Label> labels)
        {
            // A null stock rule stores only the header and details. Branch, supplier and operator
            // stay unset, and the sheet number is built from the kind and the timestamp.
            return StockHandler.SaveSheet(source, "LP", new SheetMaster { oper_time = DateTime.Now }, labels, null);
        }

        public string SyncPDA(IDataSource source, List<PdaData> rows)
        {
            return StockHandler.SaveSheet(source, "PD", new SheetMaster { oper_time = DateTime.Now }, rows, null);
        }
    }
}
