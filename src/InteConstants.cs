/*
 * Central store of the names, paths, file extensions, layer numbers and version values used across
 * the program, held as const or static readonly members of one class with no instance state. Const
 * members are fixed at compile time and can feed other const expressions, while static readonly
 * ones are set when the class is first used. Two of them read Application.dataPath, so that first
 * use needs the Unity runtime. Many paths are built by joining smaller names, so renaming a node
 * name changes every path built from it. The two helper methods test a name by exact match against
 * the cubemap arrays.
 */
using System.Collections.Generic;
public class InteConstants
{
    public const string FLOOR_MAIN = "floor";
    public const string CEILING_MAIN = "ceiling";
    public const string FLOOR_GROUP_IN_ROOM_PATH = "Floor";
    public const string CEILING_IN_ROOM = "Ceiling";
    /// <summary>
    /// Resolves to "Floor/floor": the floor node inside a room's Floor group, in the
    /// slash-separated form Transform.Find accepts.
    /// </summary>
    public const string FLOOR_IN_ROOM_PATH = FLOOR_GROUP_IN_ROOM_PATH + "/" + FLOOR_MAIN;
    /// <summary>
    /// Resolves to "Ceiling/ceiling" in the same way.
    /// </summary>
    public const string CEILING_IN_ROOM_PATH = CEILING_IN_ROOM + "/" + CEILING_MAIN;
    public const string OUTER_WALL_IN_ROOM = "OuterWall";
    public const string WALLS_IN_ROOM = "Wall";
    public const string VIRTUALWALLS_IN_ROOM = "VirtualWalls";
    public const string VIRTUALWALL_IN_ROOM = "VirtualWall";
    public const string BALCONY_IN_ROOM = "Balcony";
    public const string WINDOWSILL_IN_ROOM = "Windowsill";
    /// <summary>
    /// Same string as DOORTYPE_FRAME below.
    /// </summary>
    public const string DOORFRAME_IN_ROOM = "Doorframe";
    public const string WINDOWFRAME_IN_ROOM = "WindowFrame";
    public const string HANDRAIL_IN_ROOM = "Handrail";
    public const string TEXTURE_BASKET = "TBasket";
    public const string ESCAPE_INACTIVE_NAME = "NormalMattress";
    /// <summary>
    /// Layer numbers run from 0 to 31, and each mask sets the single bit for its layer, e.g. 1
    /// &lt;&lt; 11 = 2048, for use with Unity layer-mask parameters such as a camera's culling
    /// mask.
    /// </summary>
    public const int UILayer = 11;
    public const int UIMask = (1 << UILayer);
    /// <summary>
    /// 1 &lt;&lt; 12 = 4096.
    /// </summary>
    public const int DetailLayer = 12;
    public const int DetailMask = (1 << DetailLayer);
    /// <summary>
    /// 1 &lt;&lt; 16 = 65536.
    /// </summary>
    public const int NO_LIGHTMAP_LAYER = 16;
    public const int NO_LIGHTMAP_MASK = 1 << NO_LIGHTMAP_LAYER;
    /// <summary>
    /// Layer 12 is also DetailLayer, so PLACEMENT_MASK and DetailMask are the same bit.
    /// </summary>
    public const int PLACEMENT_LAYER = 12;
    public const int PLACEMENT_MASK = (1 << PLACEMENT_LAYER);// 4096
    /// <summary>
    /// In the editor dataPath ends with "Assets", so this is the index where "Assets" starts; e.g.
    /// "/proj/Assets" has length 12, giving 6, and Substring(6) of "/proj/Assets/a.png" yields
    /// "Assets/a.png".
    /// </summary>
    public readonly static int INDEX_ASSET_IN_DATAPATH = UnityEngine.Application.dataPath.Length - 6;
    /// <summary>
    /// Wrapped around a cubemap name to form the flag strings below, e.g. "*CubeMap1*".
    /// </summary>
    public readonly static string STAR_FLAG = "*";
    /// <summary>
    /// Folder paths ending in "/" take a file name appended directly; those without a trailing
    /// slash, such as SCENE_CAMERA, need a separator added first.
    /// </summary>
    public readonly static string CUBEMAPS_PATH = "Assets/InteDesign/Prefab/CubeMaps/";
    public readonly static string LIGHTCOOKIE_PATH = "Assets/InteDesign/Standard Assets/Light Cookies/";
    /// <summary>
    /// Same string as FURNITURE_PREFAB_PATH.
    /// </summary>
    public readonly static string FURNITURE_BASE = "Assets/Model_Export/Furnitures/";
    public readonly static string SCENE_CAMERA = "Assets/InteDesign/Scene/Camera";
    public readonly static string FILES_FURNITURE_DATAS = "Assets/Model_Export/Files/FURNITURE_DATA.txt";
    /// <summary>
    /// Also serves as VersionBase, so changing it changes how version parts are combined.
    /// </summary>
    public const int SCENE_DEPTH = 1000;
    public readonly static string FILES_VALID_SHADERS_INFO = "Assets/InteDesign/Script/Shaders/Valid_Shaders.txt";
    public readonly static string PREFAB_BASE_REL = "Model Prefab";
    public readonly static string TEXTURE_SUB_PATH = "texture/";
    public readonly static string INTEDESIGN_PREFAB_PATH = "Assets/InteDesign/Prefab";
    public readonly static string ROOM_TEXTURE_PATH = "Assets/Model/Room/Texture";
    public readonly static string ANDROID_PLATFORM_PATH = "LightmapConverter/AndroidPlatform";
    public readonly static string IOS_PLATFORM_PATH = "LightmapConverter/IosPlatform";
    public readonly static string SCENE_SAVE_PATH = "Assets/Scene/TestBake.unity";
    public readonly static string DEFAULT_STYLE_PATH = "Suite/DefaultStyle/";
    public readonly static string FURNITURE_MODEL_PATH = "Assets/Model/Furnitures/";
    public readonly static string FURNITURE_PREFAB_PATH = "Assets/Model_Export/Furnitures/";
    public readonly static string SCENE_DIR = "Assets/Scene";
    public readonly static string ROOMS_NODE = "Rooms";
    public readonly static string WALL_NODE = WALLS_IN_ROOM;
    public readonly static string CLOSET_IN_ROOM = "Closet";
    public const string DOORTYPE_FRAME = "Doorframe";
    public const string DOORTYPE_SLIDING = "SlidingDoor";
    /// <summary>
    /// This value contains two dots, so Path.GetExtension returns only ".bin" for such a file;
    /// matching the whole suffix needs EndsWith.
    /// </summary>
    public const string ROUGH_FILE_EXTENSION = ".rough.bin";
    public readonly static string WALLSIZER_NODE_WALLS = "Deco base (Walls)";
    public readonly static string WALLSIZER_NODE_WALLCROWNS = "Deco base (WallCrowns)";
    public readonly static string WALLSIZER_NODE_WALLSKIRTS = "Deco base (WallSkirts)";

    public readonly static string CUBEMAP1 = "CubeMap1";
    public readonly static string CUBEMAP2 = "CubeMap2";
    public readonly static string GLASS_SPEC = "glass_spec";
    /// <summary>
    /// Bare cubemap names, checked by IsCubemapNameValid.
    /// </summary>
    public readonly static string[] ValidCubemaps = { CUBEMAP1, CUBEMAP2, GLASS_SPEC };
    public readonly static string CUBEMAP1_FLAG = STAR_FLAG + CUBEMAP1 + STAR_FLAG;
    public readonly static string CUBEMAP2_FLAG = STAR_FLAG + CUBEMAP2 + STAR_FLAG;
    public readonly static string GLASS_SPEC_FLAG = STAR_FLAG + GLASS_SPEC + STAR_FLAG;
    /// <summary>
    /// Starred forms in the same order as ValidCubemaps, checked by IsCubemapTexture.
    /// </summary>
    public readonly static string[] CubemapFlagArray = { CUBEMAP1_FLAG, CUBEMAP2_FLAG, GLASS_SPEC_FLAG };

    public readonly static string LIGHT_1 = "Light_1";
    public readonly static string LIGHT_2 = "Light_2";
    public readonly static string LIGHT_3 = "Light_3";
    public readonly static string LIGHT_4 = "Light_4";
    public readonly static string LIGHT_5 = "Light_5";
    public readonly static string LIGHT_6 = "Light_6";
    public readonly static string LIGHT_7 = "Light_7";
    /// <summary>
    /// Seven names, Light_1 through Light_7.
    /// </summary>
    public readonly static string[] ValidLightCookie = { LIGHT_1, LIGHT_2, LIGHT_3, LIGHT_4, LIGHT_5, LIGHT_6, LIGHT_7 };

    public readonly static string JPG_EXTENSION = ".jpg";
    public readonly static string CUBEMAP_EXTENSION = ".cubemap";
    public readonly static string PNG_EXTENSION = ".png";
    public readonly static string UNITY3D_EXTENSION = ".unity3d";
    public readonly static string TIF_EXTENSION = ".tif";
    public readonly static string ARRANGE_FILE_EXT = ".arrange";
    public readonly static string LIGHTMAP_FILE_EXT = ".lightmap";
    public readonly static string FIRST_FILE_EXT = ".first";
    public readonly static string SECOND_FILE_EXT = ".second";
    public readonly static string THIRD_FILE_EXT = ".third";
    public readonly static string JSON_FILE_EXT = ".json";
    /// <summary>
    /// Same value as UNITY3D_EXTENSION.
    /// </summary>
    public readonly static string TEXTURE_FILE_EXT = ".unity3d";
    public const int PNG_KEY = 1234567890;
    public readonly static string SCENE_EXTENSION = ".unity";
    /// <summary>
    /// Unlike the other extension values this has no leading dot.
    /// </summary>
    public readonly static string AUTO_SAVE_SCENE_EXTENSION = "autoSave.bin";
    public readonly static string BACKUP_EXTENSION = ".backup";

    public readonly static string INITIAL_POSITION_NODE = "Initial_Position";
    public const string ProxyHost = "127.0.0.1";
    public const int ProxyPort = 8888;
    public const string VersionPrefix = "?v";
    /// <summary>
    /// The leading slash makes GameObject.Find search from the scene root; resolves to
    /// "/ApartmentExport/Initial_Position".
    /// </summary>
    public readonly static string INITIAL_POSITION_IN_SCENE = "/ApartmentExport/" + INITIAL_POSITION_NODE;
    public readonly static string FURNITURES_NODE = "Furnitures";
    public readonly static string ROOT_IN_SCENE = "/ApartmentExport";
    /// <summary>
    /// Resolves to "/ApartmentExport/Apartment/Furnitures", the same string as FURNITURES_IN_SCENE.
    /// </summary>
    public readonly static string FURNITURES_PATH_IN_SCENE = ROOT_IN_SCENE + "/Apartment/" + FURNITURES_NODE;
    public readonly static string APARTMENT_IN_SCENE = "/ApartmentExport/Apartment";
    public readonly static string ROOMS_IN_SCENE = "/ApartmentExport/Apartment/Rooms";
    /// <summary>
    /// ROOMS_IN_SCENE without the root node and its leading slash, a form Transform.Find takes
    /// relative to the ApartmentExport transform.
    /// </summary>
    public readonly static string ROOMS_IN_ROOT = "Apartment/Rooms";
    public readonly static string FURNITURES_IN_SCENE = "/ApartmentExport/Apartment/Furnitures";
    /// <summary>
    /// List.Contains on these lists compares whole type names with ordinal, case-sensitive
    /// equality.
    /// </summary>
    public readonly static List<string> FURNITURE_DISPLAY_TYPE = new List<string>() { "WallShelf", "Books",
                                                                               "MiscDecoration",
                                                                               "DecorativePicture",
                                                                               "PhotoFrame"};
    public readonly static List<string> FURNITURE_CEILING_PROJECTLIGHT_TYPE = new List<string>() { "CeilingSpotlight",
                                                                                          "WallLamp",
                                                                                          "CeilingLight"};
    /// <summary>
    /// Plain static fields, not readonly, so code can reassign these values at runtime.
    /// </summary>
    public static float SLIDINGDOOR_SINGLEGLASSTOP = 0.97f;
    public static float SLIDINGDOOR_SMALLTHREEGLASSTOP = 1.31f;
    public static float SLIDINGDOOR_TWOGLASS_SIZETOP = 1.91f;
    public static float SLIDINGDOOR_THREEGLASS_SIZETOP = 2.60f;
    public readonly static string EXPORT_ROUGHCAST = "roughcast";
    public readonly static string AUTO_BAKED_RESULT = "autoResult";
    public readonly static string VERSION_INFO_PATH = "versionInfo.txt";
    public readonly static string FURNITURE_GROUP = "FurnitureGroup";
    public readonly static string FURNITURE_MODEL_NODE = "Model";
    public readonly static string FURNITURE_COLLIDER = "collider";
    public readonly static string FURNITURE_MESH = "mesh";
    /// <summary>
    /// Same string as REL_FURNITURE_MESH below.
    /// </summary>
    public readonly static string FURNITURE_MESH_SLICE_MODEL = "Model/mesh";
    /// <summary>
    /// Same string as REL_FURNITURE_COLLIDER below.
    /// </summary>
    public readonly static string FURNITURE_COLLIDER_SLICE_MODEL = "Model/collider";
    public readonly static string FURNITURE_PLACEMENT = "placement";
    public readonly static string FURNITURE_LIGHT = "lights";
    public readonly static string FURNITURE_SLICER = "slicer";
    /// <summary>
    /// Same string as REL_FURNITURE_SLICER below.
    /// </summary>
    public readonly static string FURNITURE_SLICER_MODEL = "Model/slicer";
    public readonly static string FURNITURE_NORMAL = "normal";
    public readonly static string FRONT_NORMAL = "facing1";
    public readonly static string FRONT_SLICER = "frontSlicer";
    public readonly static string BACK_SLICER = "backSlicer";
    public readonly static string LEFT_SLICER = "leftSlicer";
    public readonly static string RIGHT_SLICER = "rightSlicer";
    public readonly static string UP_SLICER = "upSlicer";
    public readonly static string DOWN_SLICER = "downSlicer";
    public readonly static string SLICER_BOUNDINGBOX = "boundingBox";
    /// <summary>
    /// Each REL_ path joins the Model node name with a child name, e.g. "Model/collider", for a
    /// Transform.Find relative to the node that holds Model.
    /// </summary>
    public readonly static string REL_FURNITURE_COLLIDER = FURNITURE_MODEL_NODE + "/" + FURNITURE_COLLIDER;
    public readonly static string REL_FURNITURE_MESH = FURNITURE_MODEL_NODE + "/" + FURNITURE_MESH;
    public readonly static string REL_FURNITURE_PLACEMENT = FURNITURE_MODEL_NODE + "/" + FURNITURE_PLACEMENT;
    public readonly static string REL_FURNITURE_LIGHT = FURNITURE_MODEL_NODE + "/" + FURNITURE_LIGHT;
    public readonly static string REL_FURNITURE_SLICER = FURNITURE_MODEL_NODE + "/" + FURNITURE_SLICER;

    public readonly static string SCENE_CAPTURE_PREVIEW = "Assets/InteDesign/Scene/Camera/CapturePreview.unity";
    public readonly static string SCENE_CAPTURE_CAMERA_FOLDER = "Assets/InteDesign/Scene/Camera";
    public readonly static string SCENE_CAPTURE_CAMERA_CACHE_FOLDER = "Assets/SceneCache";
    public readonly static string SPOT_CAPTURE_PREVIEW = "FurnitureContainer";
    public readonly static string WAIT_LIST_TO_CAPTURE_PREVIEW = "WaitList";
    public readonly static int PREVIEW_ASPECT_COUNT = 1;
    public readonly static float ZeroThres = 0.001f;
    public readonly static string EXCEPTION_APARTMENTNODECOUNT_MISMATCH = "apartmentNodeCountMismatch";
    /// <summary>
    /// Has no initializer; the static constructor sets it.
    /// </summary>
    public readonly static string PROJECT_NAME;
    public readonly static float FURNITURE_DISPLAY_ANGLE = 78f;
    public readonly static float FURNITURE_DISPLAY_DISTSQRT = 0.01f;
    public readonly static int MAJOR_VERSION = 1;
    public readonly static int MINOR_VERSION = 1;
    public readonly static int BUILD_VERSION = 0;
    public readonly static int MaxVersion = 999;
    /// <summary>
    /// Version parts are combined in base 1000, which MaxVersion 999 keeps each part
    /// under; e.g. 1.1.0 would be 1*1000000 + 1*1000 + 0 = 1001000.
    /// </summary>
    public readonly static int VersionBase = SCENE_DEPTH;
    public readonly static string REPLACE_ROOM_SETTING_REL_PATH = "Suite/Replace_room_setting.csv";
    /// <summary>
    /// Column and item separators for the replace-room CSV named above, which marks booleans with
    /// the T and F flags.
    /// </summary>
    public readonly static char ReplaceColumnSeparator = ',';
    public readonly static char ReplaceItemSeparator = ';';
    public readonly static string ReplaceTrueFlag = "T";
    public readonly static string ReplaceFalseFlag = "F";
    public readonly static string STYLE_NAME = "styleTemplate.xml";
    public readonly static string SETINFO_NAME = "setInfo.xml";

    public readonly static string PLATFORM = "android/";
    public readonly static string ADDIUNITYFILE_LIGHTCOOKIES = "light_cookie.unity3d";
    public readonly static string ADDIUNITYFILE_CUBEMAP = "cubemap.unity3d";
    public readonly static string ADDIUNITYFILE_SHADERS = "shaders.unity3d";

    /// <summary>
    /// Matches one or more letters, digits, underscores, dots or hyphens; it has no ^ or $ anchors,
    /// so checking a whole name needs the match to cover the full string.
    /// </summary>
    public readonly static string FILENAME_FORCHECK_REGULAREXPRESSIONS = "[a-zA-Z0-9_\\.\\-]+";

    public readonly static string lightModelPath = string.Empty;

    /// <summary>
    /// Takes the folder that contains Assets and keeps its last name; e.g. dataPath
    /// "/work/Proj/Assets" gives parent "/work/Proj" and PROJECT_NAME "Proj".
    /// </summary>
    static InteConstants()
    {
        var parentPath = System.IO.Path.GetDirectoryName(UnityEngine.Application.dataPath);
        PROJECT_NAME = System.IO.Path.GetFileName(parentPath);
    }

    /// <summary>
    /// Exact, case-sensitive match against the bare names; "CubeMap1" passes but "*CubeMap1*" does
    /// not, and null returns false.
    /// </summary>
    public static bool IsCubemapNameValid(string name)
    {
        return System.Array.IndexOf(ValidCubemaps, name) != -1;
    }

    /// <summary>
    /// Counterpart of IsCubemapNameValid: only the starred forms pass, so "*CubeMap1*" returns true
    /// and "CubeMap1" returns false.
    /// </summary>
    public static bool IsCubemapTexture(string name)
    {
        return System.Array.IndexOf(CubemapFlagArray, name) != -1;
    }
}
