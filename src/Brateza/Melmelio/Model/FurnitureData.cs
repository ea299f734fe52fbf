/*
 * Carries one furniture item's JSON data and defines its identity: Equals and GetHashCode both
 * work on the brand/type/prefabName path without case, so instances with equal paths act as one
 * key in hashed collections. AttributesID lazily joins attribute IDs and caches the result in a
 * private field. LightCopyFrom copies fields from another instance and shares its collections
 * rather than cloning them. GetAttributeTemplates returns a fixed sample dictionary that does not
 * depend on instance state.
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
    public class FurnitureData
    {
        private string categoryID;

        #region Class Fields (17) 

        // field categoryID is called ThreeCateID in the arrange service

        public static readonly string ATTRIBUTE_SEPARATOR = ";";
        public string ID;
        public string ObjectId;
        public string brand;
        /// <summary>
        /// Starts true for every new instance; LightCopyFrom overwrites it.
        /// </summary>
        public bool Completemodel = true;
        public decimal price;
        public decimal actualPrice;
        public string prefabName;
        public string type;
        public bool movedByOtherFur;
        public bool moveOtherFur;
        public bool pasteCeiling;
        public bool pasteFloor;
        public bool pasteWall;
        public bool isHardDecorative;


        /// <summary>
        /// GetChineseName in FurnitureDataExtension reads its 名称 entry and falls back to prefabName
        /// when that entry is absent.
        /// </summary>
        public Dictionary<string, string> chineseAttributes = new Dictionary<string, string>();

        public Dictionary<string, List<FurnitureAttribute>> attributeTemplates = new Dictionary<string, List<FurnitureAttribute>>();



        /// <summary>
        /// Starts null, which makes IsNeedUpdateAttributes true for a Saleable item and leaves
        /// AttributesID returning null until a list is assigned.
        /// </summary>
        public List<FurnitureAttribute> attributes;

        #endregion Class Fields 

        #region Public Properties (15) 

        /// <summary>
        /// 要求更新属性
        /// </summary>
        public bool IsNeedUpdateAttributes { get { return this.Saleable && attributes == null; } }

        public string ThreeCateID { get { return categoryID; } set { categoryID = value; } }

        public int Version { get; set; }

        public string Title { get; set; }

        public string ProCode { get; set; }

        public string StyleName { get; set; }

        public string Size { get; set; }

        public bool Saleable { get; set; }


        public bool isPublished { get; set; }

        #endregion Public Properties 

        #region Class Fields (2) 

        /// <summary>
        /// Cache for AttributesID. Once it is non-empty it is returned as is, even if attributes is
        /// later replaced or edited.
        /// </summary>
        private string attributeIDs;

        #endregion Class Fields 

        #region Public Methods (4) 

        /// <summary>
        /// 判断两个家具的的brand，type,prefabName名称是否相同，而非判断整体这两个对象是否相同
        /// </summary>
        /// <param name="obj">比较的对象</param>
        /// <returns>当这三个字段相等的时候返回true，否则返回false</returns>
        public override bool Equals(object obj)
        {
            // The as-cast yields null both for null and for any other type, so both cases return
            // false.
            FurnitureData objData = obj as FurnitureData;

            if (objData == null)
            {
                return false;
            }

            // Compares each of the three fields ordinally without case and ignores price, ID and
            // attributes, e.g. "Brand"/"Sofa"/"A1" equals "brand"/"sofa"/"a1".
            return string.Equals(brand, objData.brand, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(type, objData.type, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(prefabName, objData.prefabName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// For attribute IDs "111" and "112" it yields "111;112".
        /// </summary>
        public string AttributesID
        {
            get
            {
                // An empty attributes list joins to an empty string, which fails this test again,
                // so the join repeats on every call.
                if (string.IsNullOrEmpty(attributeIDs) && attributes!=null)
                {
                    string[] IDs = new string[attributes.Count];
                    for (int i = 0; i < IDs.Length; i++)
                    {
                        IDs[i] = attributes[i].ID;
                    }
                    attributeIDs = string.Join(ATTRIBUTE_SEPARATOR, IDs);
                }
                return attributeIDs;
            }
        }

        /// <summary>
        /// 路径唯一
        /// </summary>
        public override string ToString()
        {
            // A null part formats as empty, e.g. brand null, type "sofa" and prefabName "a1" give
            // "/sofa/a1".
            return string.Format("{0}/{1}/{2}", brand, type, prefabName);
        }

        /// <summary>
        /// Hashes the brand/type/prefabName path without case, as Equals compares it.
        /// </summary>
        public override int GetHashCode()
        {
            // Different splits such as "a/b"+"c" and "a"+"b/c" produce the same path and hash, yet
            // Equals still finds them unequal.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
        }


        #endregion Public Methods 

        #region Class Methods (1) 

        /// <summary>
        /// 临时的
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<FurnitureAttribute>> GetAttributeTemplates()
        {
            // Builds a new dictionary on each call with two keys, each mapped to four hard-coded
            // attributes; instance fields are left untouched.
            Dictionary<string, List<FurnitureAttribute>> attrTemplates = new Dictionary<string, List<FurnitureAttribute>>();


            List<FurnitureAttribute> colorList = new List<FurnitureAttribute>();
            List<FurnitureAttribute> mateList = new List<FurnitureAttribute>();

            mateList.Add(new FurnitureAttribute("皮","1111"));
            mateList.Add(new FurnitureAttribute("铜","1121"));
            mateList.Add(new FurnitureAttribute("钢","1131"));
            mateList.Add(new FurnitureAttribute("布","1131"));

            attrTemplates["材料"] = mateList;

            colorList.Add(new FurnitureAttribute("黄色", "111"));
            colorList.Add(new FurnitureAttribute("白色", "112"));
            colorList.Add(new FurnitureAttribute("蓝色", "113"));
            colorList.Add(new FurnitureAttribute("绿色", "113"));

            attrTemplates["颜色"] = colorList;

            return attrTemplates;
        }

        #endregion Class Methods 
        /// <summary>
        /// Assigns references for attributes, attributeTemplates and chineseAttributes, so later
        /// edits to those collections show in both objects. ProCode and the attributeIDs cache are
        /// not copied, so an AttributesID already cached here is kept.
        /// </summary>
        public void LightCopyFrom(FurnitureData other)
        {
            this.attributes = other.attributes;
            this.attributeTemplates = other.attributeTemplates;
            this.chineseAttributes = other.chineseAttributes;
            this.ID = other.ID;
            this.ObjectId = other.ObjectId;
            this.brand = other.brand;
            this.type = other.type;
            this.prefabName = other.prefabName;
            this.price = other.price;
            this.actualPrice = other.actualPrice;
            this.pasteCeiling = other.pasteCeiling;
            this.pasteWall = other.pasteWall;
            this.pasteFloor = other.pasteFloor;
            this.moveOtherFur = other.moveOtherFur;
            this.movedByOtherFur = other.movedByOtherFur;
            this.Title = other.Title;
            this.StyleName = other.StyleName;
            this.Size = other.Size;
            this.Saleable = other.Saleable;
            this.Completemodel = other.Completemodel;
            this.isPublished = other.isPublished;
            this.Version = other.Version;
            this.ThreeCateID = other.ThreeCateID;
            this.isHardDecorative = other.isHardDecorative;
        }
    }
}
