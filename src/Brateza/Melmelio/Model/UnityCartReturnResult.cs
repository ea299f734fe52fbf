/*
 * Cart-operation result with a count and decimal totals, both overall and for the current goods;
 * it has no logic.
 */
namespace Brateza.Melmelio.Model
{
    /// <summary>
    /// 购物车操作返回的信息的包装类
    /// </summary>
    public class UnityCartReturnResult
    {
        public UnityCartReturnResult()
        {
        }

        public int Count { get; set; }

        public int GoodsTotalCount { get; set; }

        public decimal GoodsTotalPrice { get; set; }

        public int CurrGoodsTotalCount { get; set; }

        public decimal CurrGoodsTotalPrice { get; set; }
    }


}
