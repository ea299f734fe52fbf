/*
 * Serializable label-and-ID option for a furniture attribute; the parameterless constructor exists
 * for serialization.
 */
using System;

namespace Brateza.Melmelio.Model
{
    /// <summary>
    /// 家具可选属性
    /// </summary>
    [Serializable]
    public class FurnitureAttribute
    {
        /// <summary>
        /// Chains to the empty constructor and then sets label and ID; AttributeType stays null.
        /// </summary>
        public FurnitureAttribute(string label, string id) : this()
        {
            Lable = label;
            ID = id;
        }
        /// <summary>
        /// 空构造函数，序列化需要
        /// </summary>
        public FurnitureAttribute()
        {
            
        }

        #region Public Properties (3) 

        public string AttributeType { get; set; }

        public string ID { get; set; }

        public string Lable { get; set; }

        #endregion Public Properties 

    }
}
