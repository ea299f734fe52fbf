/*
 * Serializable scene description: paths and versions for apartment, arrangement and design files,
 * plus naming, style, designer, skybox, room and scene type, view count and timestamp. Every
 * member is an auto-property, so the object only carries values and enforces no relation between
 * them.
 */
using System;
using Brateza.Melmelio.Enum;

namespace Brateza.Melmelio.Model
{
    /// <summary>
    /// 场景信息
    /// </summary>
    [Serializable]
    public class SceneInfo
    {
        #region Public Properties (20) 

        /// <summary>
        /// 户型文件存放路径前缀
        /// </summary>
        public string ApartmentFileBase { get; set; }

        /// <summary>
        /// 户型版本
        /// </summary>
        public int ApartmentVersion { get; set; }

        /// <summary>
        /// 布局文件存放路径前缀
        /// </summary>
        public string ArrangeBasePath { get; set; }

        /// <summary>
        /// 布局版本
        /// </summary>
        public int ArrangeVersion { get; set; }

        /// <summary>
        /// 预设设计方案的设计师
        /// </summary>
        public string Designer { get; set; }

        /// <summary>
        /// 基础资源路径
        /// </summary>
        public string DesignFileBase { get; set; }

        /// <summary>
        /// 场景ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 布置方案步骤
        /// </summary>
        public ArrangeStep ArrangeStep { get; set; }

        /// <summary>
        /// 场景名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 场景原始风格
        /// </summary>
        public string OriginalStyle { get; set; }

        /// <summary>
        /// Plain string; nothing here checks its form.
        /// </summary>
        public string PreviewUrl { get; set; }

        /// <summary>
        /// RoomType, SceneType and ArrangeStep come from Brateza.Melmelio.Enum.
        /// </summary>
        public RoomType RoomType { get; set; }

        public SceneType SceneType { get; set; }

        public string SkyBoxFileName { get; set; }

        public int SkyBoxVersion { get; set; }

        public string SpecialRoom { get; set; }

        /// <summary>
        /// 风格名称
        /// </summary>
        public string StyleName { get; set; }

        /// <summary>
        /// Holds DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime TimeStamp { get; set; }
        public int ViewCount { get; set; }

        #endregion Public Properties 

        #region Public Constructors (1)

        /// <summary>
        /// The constructor sets nothing: strings start null, numbers at 0, enums at their zero
        /// value and HasStyleTemplate at false.
        /// </summary>
        public SceneInfo()
        {
        }

        #endregion Public Constructors

        #region Public Properties (1) 

        public bool HasStyleTemplate{get;set;}

        #endregion Public Properties 
    }
}
