/*
 * Extension helpers that read FurnitureData fields to answer placement and identity questions and
 * to pick a display name.
 */
using Brateza.Melmelio.Model;
using System.Collections.Generic;

namespace Brateza.WebPlayerScript.Extension
{
    public static class FurnitureDataExtension
    {
        public static bool IsProduct(this FurnitureData furnitureData)
        {
            // Only the ID decides this; null and empty IDs both count as non-products.
            return !string.IsNullOrEmpty(furnitureData.ID);
        }

        public static bool IsVerticalMovable(this FurnitureData furnitureData)
        {
            return furnitureData.pasteWall;
        }

        public static bool IsHorizontalMovable(this FurnitureData furnitureData)
        {
            // Either ceiling or floor attachment allows horizontal moves; pasteWall alone does
            // not.
            return furnitureData.pasteCeiling || furnitureData.pasteFloor;
        }
        public static int GetIDHashCode(this FurnitureData furnitureData)
        {
            if (furnitureData.ID!=null)
            {
                return furnitureData.ID.GetHashCode();
            }
            // A null ID hashes like an empty string, so null and "" IDs get the same hash.
            return string.Empty.GetHashCode();
        }
        public static string GetChineseName(this FurnitureData furnitureData)
        {
            string chineseNameKey="名称";
            Dictionary<string, string> chineseAttributes = furnitureData.chineseAttributes;
            // Falls back to prefabName when the dictionary is null or lacks the name key.
            if (chineseAttributes != null&&chineseAttributes.ContainsKey(chineseNameKey))
            {
                return chineseAttributes[chineseNameKey];
            }
            return furnitureData.prefabName;
        }
    }
}
