/*
 * Furniture search record whose identity is a path: prefabName if it already contains a slash,
 * otherwise brand/type/prefabName built from the fields. Equals, ToString and GetHashCode all
 * apply that rule, and Equals compares without case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brateza.Melmelio.Model
{
    /// <summary>
    /// 家具json数据结构
    /// </summary>
    [Serializable]
    public class PluginSearchFurnitureData
    {
        #region Class Fields (14)

        public string brand;
        public bool Completemodel = true;
        public decimal price;
        public decimal actualPrice;
        public string prefabName;
        public string type;


        public Dictionary<string, string> chineseAttributes = new Dictionary<string, string>();

        /// <summary>
        /// Starts as an empty list, unlike FurnitureData.attributes, which starts null.
        /// </summary>
        public List<FurnitureAttribute> attributes = new List<FurnitureAttribute>();

        public string ID;
        public string ObjectId;

        #endregion Class Fields

        #region Public Properties (8) 

        public string Title { get; set; }

        public string StyleName { get; set; }

        public string Size { get; set; }

        public bool Saleable { get; set; }


        public bool isPublished { get; set; }

        public int Version { get; set; }

        #endregion Public Properties

        #region Public Methods (3) 

        /// <summary>
        /// 判断两个家具的的brand，type,prefabName名称是否相同，而非判断整体这两个对象是否相同
        /// </summary>
        /// <param name="obj">比较的对象</param>
        /// <returns>当这三个字段相等的时候返回true，否则返回false</returns>
        public override bool Equals(object obj)
        {
            PluginSearchFurnitureData objData = obj as PluginSearchFurnitureData;

            if (objData == null)
            {
                return false;
            }
            // A null prefabName leaves the path null, and string.Equals treats two nulls as equal,
            // so two items without a prefabName are equal whatever their brand and type.
            string path = prefabName;
            string otherPath = objData.prefabName;
            // E.g. prefabName "A/B/C" is kept as is, while brand "a", type "b" and prefabName "c"
            // become "a/b/c", and the two compare equal.
            if (path != null && !path.Contains("/"))
            {
                path = string.Format("{0}/{1}/{2}", brand, type, prefabName);

            }

            if (otherPath != null && !otherPath.Contains("/"))
            {
                otherPath = string.Format("{0}/{1}/{2}", objData.brand, objData.type, objData.prefabName);
            }
            return string.Equals(path, otherPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 路径唯一
        /// </summary>
        public override string ToString()
        {
            // Unlike Equals, a null prefabName still formats here, giving "brand/type/".
            if (prefabName != null && prefabName.Contains("/"))
            {
                return prefabName;
            }
            return string.Format("{0}/{1}/{2}", brand, type, prefabName);
        }

        /// <summary>
        /// Hashes the path without case, as Equals compares it; a null prefabName hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            // Zero for a null prefabName keeps the hash consistent with Equals, which treats every
            // pair of such items as equal.
            return prefabName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
        }
        #endregion Public Methods 
    }
}
