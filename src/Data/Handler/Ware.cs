/*
 * Product record whose public string fields match goods query columns. ReadList turns the rows of
 * the source's prepared query into Ware objects.
 */
using System.Collections.Generic;

namespace RENVILIN.Data.Handler
{
    /// <summary>
    /// 商品
    /// </summary>
    public class Ware
    {
        public string item_no;
        public string barcode;
        public string item_name;
        public string class_no;
        public string sup_no;
        public string sup_name;
        public string unit;
        public string in_price;
        public string sale_price;
        /// <summary>
        /// 计价方式：0-普通 1-称重 2-计数
        /// </summary>
        public string weight_flag;
        public string life_day;
        public string open_price;
        public string stock_qty;

        /// <summary>
        /// 执行查询，按字段名读取每一行
        /// </summary>
        internal static List<Ware> ReadList(IDataSource source)
        {
            var wares = new List<Ware>();
            using (var reader = source.ExecuteReader(false))
            {
                while (reader.Read())
                {
                    var ware = new Ware();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Columns map to fields by exact name. A column without a matching field
                        // is ignored, and fields without a column stay null. Values are stored as
                        // trimmed text, with DBNull as an empty string.
                        typeof(Ware).GetField(reader.GetName(i))?.SetValue(ware, ExFunction.GetReaderString(reader, i));
                    }
                    wares.Add(ware);
                }
            }
            return wares;
        }
    }
}
