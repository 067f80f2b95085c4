/*
 * Lists the scales configured for one branch and the goods meant for them. Those goods have
 * weight_flag 1 or 2 and use GoodsHandler's projection with that branch's stock.
 */
using System.Collections.Generic;
using System.Data;

namespace RENVILIN.Data.Handler
{
    public interface IScaleHandler
    {
        DataTable GetScaleList(IDataSource source, string branch_no);
        List<Ware> GetScaleGoods(IDataSource source, string branch_no);
    }

    public class ScaleHandler : IScaleHandler
    {
        public DataTable GetScaleList(IDataSource source, string branch_no)
        {
            source.CommandText = "select scale_no, scale_name, scale_ip, scale_port, scale_type, branch_no from scale where branch_no = @branch_no order by scale_no";
            source.AddParameter("@branch_no", branch_no);
            return source.ExecuteDataTable();
        }

        /// <summary>
        /// 称重（1）与计数（2）商品，带本仓库存
        /// </summary>
        public List<Ware> GetScaleGoods(IDataSource source, string branch_no)
        {
            // WareSelect requires @branch_no. Goods with flag 0 or any other value are excluded.
            source.CommandText = GoodsHandler.WareSelect + " where g.weight_flag in ('1', '2') order by g.item_no";
            source.AddParameter("@branch_no", branch_no);
            return Ware.ReadList(source);
        }
    }
}
