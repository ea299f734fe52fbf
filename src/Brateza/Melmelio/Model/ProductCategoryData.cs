/*
 * Serializable category record with Chinese and English names; each entry points to its parent
 * through ParentID, which holds another entry's ID.
 */
using System;

namespace Brateza.Melmelio.Model
{
    /// <summary>
    /// 家具大类、小类Json数据
    /// </summary>
    [Serializable]
    public class ProductCategoryData
    {

        #region Public Properties (4) 

        public string ChineseName { get; set; }

        public string EnglishName { get; set; }

        /// <summary>
        /// 分类ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 父分类ID
        /// </summary>
        public string ParentID { get; set; }

        #endregion Public Properties 

    }
}
