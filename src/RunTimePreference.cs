/*
 * Holds process-wide runtime settings in one lazily created instance: asset base paths and version
 * numbers, display toggles, the scene play mode and a requested render quality level. The two path
 * properties store nothing here. They read and write the matching values on
 * WebManager.RunTimePreference instead. Setting the quality level records it and also pushes
 * antialiasing and anisotropic filtering values into Unity's QualitySettings right away.
 */
using Brateza.Melmelio.Enum;
using Brateza.Web;

public class RunTimePreference
{
    #region Fields
    private static RunTimePreference instance;

    public int webplayerVersion;

    public string backURL;

    public int OrphanVersion;

    public string addiUnityFileBase;

    public string FurniturePreviewBase;

    /// <summary>
    /// 记录设置的渲染质量级别
    /// </summary>
    private Brateza.Melmelio.Enum.QualityLevel qualityLevel;
    #endregion //Fields

    #region Properties
    /// <summary>
    /// Created on first access and then reused, so every caller shares the same fields; nothing
    /// here resets it.
    /// </summary>
    public static RunTimePreference Instance
    {
        get
        {
            if(instance == null)
            {
                instance = new RunTimePreference();
            }
            return instance;
        }
    }

    public bool CustomConfig
    {
        get;
        set;
    }

    /// <summary>
    /// 是否显示墙体贴图
    /// </summary>
    public bool DisplayRoomTexture
    {
        get;
        set;
    }

    /// <summary>
    /// 是否显示家具贴图
    /// </summary>
    public bool DisplayFurnitureTexture
    {
        get;
        set;
    }

    public bool IsRealtimeCubemap { get; set; }

    public float TextureResizeRatio { get; set; }

    public Brateza.Melmelio.Enum.SceneType playMode = SceneType.AutoArrange;

    /// <summary>
    /// Reads and writes pass straight through to WebManager.RunTimePreference, so a value set here
    /// is what that object returns, and the other way round.
    /// </summary>
    public string serverPageBase
    {
        get
        {
            return WebManager.RunTimePreference.serverPageBase;
        }

        set
        {
            WebManager.RunTimePreference.serverPageBase = value;
        }
    }

    public string furnitureBasePath
    {
        get
        {
            return WebManager.RunTimePreference.furnitureBasePath;
        }

        set
        {
            WebManager.RunTimePreference.furnitureBasePath = value;
        }
    }
    #endregion //Properties

    #region Method
    /// <summary>
    /// 用于初始化的请求渲染级别, 记录了初始请求的级别,当实际渲染等级不同于
    /// 该级别时会尝试调低或调高实际渲染级别.
    /// </summary>
    public QualityLevel GetQualityLevel()
    {
        // Returns the last value given to SetQualityLevel, or the enum's default value if it was
        // never called; it does not read Unity's current settings.
        return qualityLevel;
    }

    /// <summary>
    /// 重设请求渲染级别,并调整渲染级别相关参数
    /// </summary>
    public void SetQualityLevel(Brateza.Melmelio.Enum.QualityLevel level)
    {
        qualityLevel = level;
        // Fantastic gets 8x multisampling and Beautiful gets 2x, both with anisotropic filtering
        // forced on; every other level turns both off.
        switch(qualityLevel)
        {
            case QualityLevel.Fantastic:
                UnityEngine.QualitySettings.antiAliasing = 8;
                UnityEngine.QualitySettings.anisotropicFiltering = UnityEngine.AnisotropicFiltering.ForceEnable;
                break;
            case QualityLevel.Beautiful:
                UnityEngine.QualitySettings.antiAliasing = 2;
                UnityEngine.QualitySettings.anisotropicFiltering = UnityEngine.AnisotropicFiltering.ForceEnable;
                break;
            default:   
                UnityEngine.QualitySettings.antiAliasing = 0;
                UnityEngine.QualitySettings.anisotropicFiltering = UnityEngine.AnisotropicFiltering.Disable;
                break;
        }
    }
    #endregion //Method



}
