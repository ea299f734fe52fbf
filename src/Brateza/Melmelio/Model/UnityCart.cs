using System.Collections.Generic;

namespace Brateza.Melmelio.Model
{
    /// <summary>
    /// Totals are set by the sender and are not computed from CartList.
    /// </summary>
    public class UnityCart
    {
        /// <summary>
        /// 购物车列表
        /// </summary>
        public List<UnityShoppingCart> CartList { get; set; }

        /// <summary>
        /// 总数量
        /// </summary>

        public int TotalCount { get; set; }
        /// <summary>
        /// 总价格
        /// </summary>
        public decimal TotalPrice { get; set; }

        public int CartCount { get; set; }
    }
}
