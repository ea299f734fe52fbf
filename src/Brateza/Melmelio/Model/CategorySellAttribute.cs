/*
 * Groups a category's sell attributes as a dictionary from composite "ID:Name" keys to value
 * lists, with static helpers that build and split those keys.
 */
using System;
using System.Collections.Generic;

namespace Brateza.Melmelio.Model
{
    public class CategorySellAttribute
    {
        public CategorySellAttribute()
        {
            // Starts empty so callers can add entries without a null check.
            SellAttributes = new Dictionary<string, List<ProductSellAttributeValue>>();
        }
        public string ID { get; set; }
        public int FurnitureCount { get; set; }
        /// <summary>
        /// 属性String：属性值列表
        /// </summary>
        public Dictionary<string, List<ProductSellAttributeValue>> SellAttributes { get; set; }

        public static string FormatSellAttributeKey(string ID, string Name)
        {
            // Joins with a colon, e.g. ID "12" and Name "Color" give "12:Color".
            return string.Format("{0}:{1}",ID,Name); 
        }

        public static ProductSellAttribute ParseSellAttributeKey(string key)
        {
            ProductSellAttribute sellAttr = new ProductSellAttribute();
            // key must be non-null. Only a key with exactly one colon parses, so "a:b:c" or "abc"
            // returns null.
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

    public class ProductSellAttribute
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class ProductSellAttributeValue
    {
        public string ID { get; set; }
        public string Value { get; set; }
    }
}
