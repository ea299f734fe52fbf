/*
 * Client display and resource-path preferences: the texture and cubemap flags start on, while
 * paths stay null and version numbers stay zero until set.
 */
namespace Brateza.Melmelio.Model
{
    public class Preferences
    {
        #region Public Properties (10) 

        public bool DisplayFurnitureTexture { get; set; }
        public bool DisplayRoomTexture { get; set; }

        /// <summary>
        /// 家具基础路径，家具清单、预览图片使用的路径
        /// </summary>
        public string FurnitureBase { get; set; }

        /// <summary>
        /// 家具预览图片基础路径,已弃用
        /// </summary>
        public string FurniturePreviewBase { get; set; }

        /// <summary>
        /// 同类家具的专属Unity文件路径(包括logo、Title等)
        /// </summary>
        public string AddiUnityFileBase { get; set; }

        public bool IsRealtimeCubemap { get; set; }

        /// <summary>
        /// 场景共有资源的基础路径
        /// </summary>
        public string ServerPageBase { get; set; }

        /// <summary>
        /// 当前web播放器的版本号
        /// </summary>
        public int WebplayerVersion { get; set; }

        /// <summary>
        /// 共有资源的版本号
        /// </summary>
        public int OrphanVersion { get; set; }


        #endregion Public Properties 
        
        /// <summary>
        /// The constructor does not set it, so it stays 0.0 until assigned.
        /// </summary>
        public double TextureResizeRatio { get; set; }

        /// <summary>
        /// Only these three flags get defaults; every other property keeps its type's default
        /// value.
        /// </summary>
        public Preferences()
        {
            DisplayRoomTexture = true;
            DisplayFurnitureTexture = true;

            IsRealtimeCubemap = true;
        }
    }
}
