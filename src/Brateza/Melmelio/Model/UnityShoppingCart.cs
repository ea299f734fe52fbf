/*
 * One cart line: a furniture item with its unit price and quantity.
 */
namespace Brateza.Melmelio.Model
{
    /// <summary>
    /// 购物车模型
    /// </summary>
    public class UnityShoppingCart
    {

        #region Public Properties (5) 

        public string CartId { get; set; }

        public FurnitureData FurnitureData { get; set; }

        public decimal Price { get; set; }

        public int Quantity { get; set; }

        /// <summary>
        /// Computed on each read, e.g. 3 × 19.90 = 59.70; it is never stored.
        /// </summary>
        public decimal TotalPrice { get { return Quantity * Price; } }

        #endregion Public Properties 

    }
}
