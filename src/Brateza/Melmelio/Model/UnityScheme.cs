/*
 * Serializable summary of a saved scheme: scene, designer, style, image URL, creation time,
 * arrangement step and the Apartment it uses.
 */
using System;
using Brateza.Melmelio.Enum;

namespace Brateza.Melmelio.Model
{
    /// <summary>
    /// web端方案对象
    /// </summary>
    [Serializable]
    public class UnityScheme
    {

        #region Public Properties (8) 

        public DateTime CreateTime { get; set; }

        public string Designer { get; set; }

        public string MainImgUrl { get; set; }

        /// <summary>
        /// Held as a string, not a decimal, so any arithmetic needs parsing first.
        /// </summary>
        public string NowPrice { get; set; }

        public string SceneId { get; set; }

        public string SceneName { get; set; }

        public string StyleName { get; set; }

        public ArrangeStep ArrangeStep { get; set; }

        public Apartment Apartment { get; set; }
        #endregion Public Properties 
    }
}
