/*
 * Branch lookups and stock sheets. SaveSheet writes every sheet in one transaction: a sheet_master
 * row, then a sheet_detail row per line. When given a stock rule, it also updates that branch's
 * stock for each line's item through ChangeStock. Receiving, return and count sheets differ only
 * in kind code and rule: add the quantity, subtract it, or replace stock with the counted
 * quantity.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace RENVILIN.Data.Handler.StockUtility
{
    public interface IStockHandler
    {
        string GetDefaultBranchNo(IDataSource source);
        DataTable GetStockList(IDataSource source);
        string GenerateInSheet(IDataSource source, SheetMaster master, List<SheetDetail> details);
        string GenerateOutSheet(IDataSource source, SheetMaster master, List<SheetDetail> details);
        string GenerateCheckSheet(IDataSource source, SheetMaster master, List<SheetDetail> details);
        DataTable GetStockQty(IDataSource source, string barcode, string branch_no);
    }

    public class StockHandler : IStockHandler
    {
        public string GetDefaultBranchNo(IDataSource source)
        {
            source.CommandText = "select branch_no from branch where default_flag = '1'";
            // Returns the first branch flagged as default; a missing result converts to an empty
            // string.
            return Convert.ToString(source.ExecuteScalar());
        }

        public DataTable GetStockList(IDataSource source)
        {
            source.CommandText = "select branch_no, branch_name, default_flag from branch order by branch_no";
            return source.ExecuteDataTable();
        }

        /// <summary>
        /// 在一个事务中保存单据表头与明细，并按 stock 调整库存（null 为不改库存），返回单号
        /// </summary>
        /// <param name="kind">单据类型：PI 进货入库 RO 退货 CR 盘点 LP 标签打印 PD 盘点机</param>
        /// <param name="stock">明细行的库存变化：(原库存, 明细数量) => 新库存</param>
        internal static string SaveSheet(IDataSource source, string kind, SheetMaster master, IEnumerable<SheetDetail> details, Func<decimal, decimal, decimal> stock)
        {
            // A sheet number supplied by the caller is kept. Otherwise it is the kind followed by
            // oper_time as a 17-digit stamp down to milliseconds.
            string sheet_no = string.IsNullOrEmpty(master.sheet_no) ? kind + master.oper_time.ToString("yyyyMMddHHmmssfff") : master.sheet_no;
            ExFunction.Transaction(source, () =>
            {
                source.CommandText = "insert into sheet_master(sheet_no, kind, branch_no, sup_no, oper_no, oper_time) values(@sheet_no, @kind, @branch_no, @sup_no, @oper_no, @oper_time)";
                source.AddParameter("@sheet_no", sheet_no);
                source.AddParameter("@kind", kind);
                source.AddParameter("@branch_no", master.branch_no);
                source.AddParameter("@sup_no", master.sup_no);
                source.AddParameter("@oper_no", master.oper_no);
                source.AddParameter("@oper_time", master.oper_time);
                source.ExecuteNonQuery();
                // Details are inserted and applied one by one, so a bad barcode on a later line
                // throws and rolls back the header and earlier lines as well.
                foreach (var detail in details)
                {
                    source.CommandText = "insert into sheet_detail(sheet_no, barcode, qty, price) values(@sheet_no, @barcode, @qty, @price)";
                    source.AddParameter("@sheet_no", sheet_no);
                    source.AddParameter("@barcode", detail.barcode);
                    source.AddParameter("@qty", detail.qty);
                    source.AddParameter("@price", detail.price);
                    source.ExecuteNonQuery();
                    if (stock != null)
                    {
                        ChangeStock(source, master.branch_no, detail, stock);
                    }
                }
            });
            return sheet_no;
        }

        static void ChangeStock(IDataSource source, string branch_no, SheetDetail detail, Func<decimal, decimal, decimal> stock)
        {
            // Resolves the barcode to item_no. No match throws, which aborts the whole sheet
            // through the surrounding transaction.
            source.CommandText = "select item_no from goods where barcode = @barcode";
            source.AddParameter("@barcode", detail.barcode);
            string item_no = source.ExecuteScalar() as string;
            if (string.IsNullOrEmpty(item_no))
            {
                throw new Exception("商品条码不存在:" + detail.barcode);
            }
            source.CommandText = "select stock_qty from stock where branch_no = @branch_no and item_no = @item_no";
            source.AddParameter("@branch_no", branch_no);
            source.AddParameter("@item_no", item_no);
            // A null result is treated as no stock row and leads to an insert. Anything else,
            // including DBNull, leads to an update, with DBNull read as quantity 0.
            object current = source.ExecuteScalar();
            source.CommandText = current == null
                ? "insert into stock(branch_no, item_no, stock_qty) values(@branch_no, @item_no, @stock_qty)"
                : "update stock set stock_qty = @stock_qty where branch_no = @branch_no and item_no = @item_no";
            source.AddParameter("@branch_no", branch_no);
            source.AddParameter("@item_no", item_no);
            // With current stock 10 and detail qty 4, a receiving sheet writes 14, a return writes
            // 6, and a count sheet writes 4.
            source.AddParameter("@stock_qty", stock(current == null || current is DBNull ? 0 : Convert.ToDecimal(current), detail.qty));
            source.ExecuteNonQuery();
        }

        public string GenerateInSheet(IDataSource source, SheetMaster master, List<SheetDetail> details)
        {
            return SaveSheet(source, "PI", master, details, (stock, qty) => stock + qty);
        }

        public string GenerateOutSheet(IDataSource source, SheetMaster master, List<SheetDetail> details)
        {
            return SaveSheet(source, "RO", master, details, (stock, qty) => stock - qty);
        }

        public string GenerateCheckSheet(IDataSource source, SheetMaster master, List<SheetDetail> details)
        {
            return SaveSheet(source, "CR", master, details, (stock, qty) => qty);
        }

        public DataTable GetStockQty(IDataSource source, string barcode, string branch_no)
        {
            // The inner join lists only items that have a stock row in the branch. An empty
            // barcode returns all of them.
            source.CommandText = "select s.branch_no, g.item_no, g.barcode, g.item_name, s.stock_qty from stock s join goods g on g.item_no = s.item_no where s.branch_no = @branch_no"
                + (string.IsNullOrEmpty(barcode) ? "" : " and g.barcode = @barcode") + " order by g.item_no";
            source.AddParameter("@branch_no", branch_no);
            source.AddParameter("@barcode", barcode);
            return source.ExecuteDataTable();
        }
    }
}
