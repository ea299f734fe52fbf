/*
 * Search response with FurnitureData items, a total count, and a sell-attribute template keyed
 * like CategorySellAttribute.SellAttributes.
 */
using System;
using System.Collections.Generic;

namespace Brateza.Melmelio.Model
{
    public class SearchResult
    {

        #region Class Fields (3) 

        public FurnitureData[] Item;

        public int TotalCount;

        public Dictionary<string,List<ProductSellAttributeValue>> Template;
        #endregion Class Fields 
        /// <summary>
        /// Same splitting rule as CategorySellAttribute.ParseSellAttributeKey: "12:Color" gives ID
        /// "12" and Name "Color", and any other colon count returns null.
        /// </summary>
        public static ProductSellAttribute ParseSellAttributeKey(string key)
        {
            ProductSellAttribute sellAttr = new ProductSellAttribute();
            string[] parts = key.Split(':');
            if (parts.Length == 2)
            {
                sellAttr.ID = parts[0];
                sellAttr.Name = parts[1];
                return sellAttr;
            }
            return null;
        }
    }

}
