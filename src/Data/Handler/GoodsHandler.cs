/*
 * Handles product data. It assigns six-digit numeric item numbers, checks whether a barcode or
 * item number exists, inserts goods rows and partially updates them from Ware fields, and lists or
 * searches goods. Listing and searching join the supplier name and one branch's stock. All of them
 * build on WareSelect, which needs @branch_no bound, and searches map rows back into Ware objects
 * through Ware.ReadList.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using RENVILIN.eProgram.Service.DataController;

namespace RENVILIN.Data.Handler
{
    public interface IGoodsHandler
    {
        void GenerateKeyNo(SqlConnectionStringBuilder connection, List<Ware> wares);
        void GenerateKeyNo(IDataSource source, Ware ware);
        bool ContainsBarcode(IDataSource source, string barcode);
        bool ContainsItemNo(IDataSource source, string item_no);
        (bool state, string message) Insert(IDataSource source, Ware ware);
        (bool state, string message) Update(IDataSource source, Ware ware, string branch_no);
        DataTable List(IDataSource source, string branch_no);
        List<Ware> GetWares(IDataSource source, string barcode, string branch_no, bool accuracy);
    }

    public class GoodsHandler : IGoodsHandler
    {
        internal const string WareSelect = "select g.item_no, g.barcode, g.item_name, g.class_no, g.sup_no, p.sup_name, g.unit, g.in_price, g.sale_price, g.weight_flag, g.life_day, g.open_price, COALESCE(s.stock_qty, 0) as stock_qty from goods g left join supplier p on p.sup_no = g.sup_no left join stock s on s.item_no = g.item_no and s.branch_no = @branch_no";

        /// <summary>
        /// 下一个空闲的数字货号（6 位）
        /// </summary>
        static long NextItemNo(IDataSource source)
        {
            // Reads every item_no and keeps the largest one that parses as a number. Non-numeric
            // numbers are skipped, and an empty table yields 1. For example, existing 000041 and
            // A7 give 42.
            long max = 0;
            source.CommandText = "select item_no from goods";
            using (var reader = source.ExecuteReader(false))
            {
                while (reader.Read())
                {
                    if (long.TryParse(ExFunction.GetReaderString(reader, 0), out long number) && number > max)
                    {
                        max = number;
                    }
                }
            }
            return max + 1;
        }

        public void GenerateKeyNo(SqlConnectionStringBuilder connection, List<Ware> wares)
        {
            // Opens its own connection from the builder's server, user, password and catalog. It
            // is disposed when numbering finishes.
            using (var source = Global.MsSqlConnect(connection.DataSource, connection.UserID, connection.Password, connection.InitialCatalog))
            {
                long next = NextItemNo(source);
                foreach (var ware in wares)
                {
                    if (string.IsNullOrEmpty(ware.item_no))
                    {
                        // Only wares without an item number get one, numbered consecutively from
                        // the first free value. With next at 42, three blank wares get 000042,
                        // 000043 and 000044. The format pads to six digits but does not shorten
                        // larger numbers.
                        ware.item_no = (next++).ToString("000000");
                    }
                }
            }
        }

        public void GenerateKeyNo(IDataSource source, Ware ware)
        {
            // Uses the caller's source and overwrites any item number the ware already has.
            ware.item_no = NextItemNo(source).ToString("000000");
        }

        public bool ContainsBarcode(IDataSource source, string barcode)
        {
            // True when at least one goods row has exactly this barcode; ContainsItemNo does the
            // same for item_no.
            return ExFunction.Count(source, "goods", "barcode", barcode) > 0;
        }

        public bool ContainsItemNo(IDataSource source, string item_no)
        {
            return ExFunction.Count(source, "goods", "item_no", item_no) > 0;
        }

        /// <summary>
        /// 商品字段作为参数，空字符串按空值
        /// </summary>
        static void AddWareParameters(IDataSource source, Ware ware)
        {
            // Each name must be a public string field of Ware, because the value is cast to
            // string. Empty or null fields are passed as null, which Update relies on to keep
            // existing columns through COALESCE.
            foreach (string field in new[] { "item_no", "barcode", "item_name", "class_no", "sup_no", "unit", "in_price", "sale_price", "weight_flag", "life_day", "open_price" })
            {
                string value = (string)typeof(Ware).GetField(field).GetValue(ware);
                source.AddParameter("@" + field, string.IsNullOrEmpty(value) ? null : value);
            }
        }

        public (bool state, string message) Insert(IDataSource source, Ware ware)
        {
            source.CommandText = "insert into goods(item_no, barcode, item_name, class_no, sup_no, unit, in_price, sale_price, weight_flag, life_day, open_price) values(@item_no, @barcode, @item_name, @class_no, @sup_no, @unit, @in_price, @sale_price, @weight_flag, @life_day, @open_price)";
            AddWareParameters(source, ware);
            // Reports success once the statement runs. Any database error propagates as an
            // exception instead of a false state.
            source.ExecuteNonQuery();
            return (true, "新增商品成功");
        }

        /// <summary>
        /// 按货号修改商品，未提交的字段保持不变
        /// </summary>
        public (bool state, string message) Update(IDataSource source, Ware ware, string branch_no)
        {
            // Every column uses COALESCE(@x, x), so a ware carrying only item_no and sale_price
            // changes just the price.
            source.CommandText = "update goods set barcode = COALESCE(@barcode, barcode), item_name = COALESCE(@item_name, item_name), class_no = COALESCE(@class_no, class_no), sup_no = COALESCE(@sup_no, sup_no), unit = COALESCE(@unit, unit), in_price = COALESCE(@in_price, in_price), sale_price = COALESCE(@sale_price, sale_price), weight_flag = COALESCE(@weight_flag, weight_flag), life_day = COALESCE(@life_day, life_day), open_price = COALESCE(@open_price, open_price) where item_no = @item_no";
            AddWareParameters(source, ware);
            // Zero affected rows means no goods row matched item_no. That is reported as a false
            // state rather than an exception.
            if (source.ExecuteNonQuery() == 0)
            {
                return (false, "商品货号不存在");
            }
            return (true, "修改商品成功");
        }

        public DataTable List(IDataSource source, string branch_no)
        {
            // Same projection as the searches, with no filter, ordered by item number.
            source.CommandText = WareSelect + " order by g.item_no";
            source.AddParameter("@branch_no", branch_no);
            return source.ExecuteDataTable();
        }

        public List<Ware> GetWares(IDataSource source, string barcode, string branch_no, bool accuracy)
        {
            // accuracy chooses an exact barcode match or a substring match. For example, barcode
            // 690 becomes %690% and matches any barcode containing it.
            source.CommandText = WareSelect + (accuracy ? " where g.barcode = @barcode" : " where g.barcode like @barcode") + " order by g.item_no";
            source.AddParameter("@branch_no", branch_no);
            source.AddParameter("@barcode", accuracy ? barcode : "%" + barcode + "%");
            // ReadList runs the prepared command and fills Ware fields by column name, including
            // sup_name and stock_qty from the joins.
            return Ware.ReadList(source);
        }
    }
}
