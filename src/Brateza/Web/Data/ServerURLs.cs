/*
 * Holds endpoint names and relative paths for server requests as static readonly strings, with no
 * logic. The entries are bare names, paths under Unity/ with no leading slash, and two paths that
 * start with a slash; several hold string.Empty. The namespace is spelled with a lowercase data,
 * unlike Brateza.Web.Data, so users must import Brateza.Web.data.
 */
namespace Brateza.Web.data
{
	public class ServerURLs
	{
        /// <summary>
        /// Bare names with no slash or path segments, unlike the Unity/ paths further down.
        /// </summary>
        public static readonly string GO_TO_LOGIN = "Login";
        public static readonly string SHARE_DESIGN_URL = "ShareDesign";
        public static readonly string SHARE_MY_DESIGN_URL = "PopupShareMyDesign";
        public static readonly string SHARE_PRODUCT_URL = "PopupShareProduct";
        public static readonly string SHARE_PHOTO_URL = "SharePicture";
		public static readonly string LOGIN_URL = string.Empty;

		public static readonly string POP_UP_HTML_PAGE = "OpenURLInColorBox";

        public static readonly string UPLOAD_FLOORPLAN_URL = "UploadFloorPlan";
        public static readonly string APPLY_3D_EXPERIENCE_URL = "Apply3DExperience";
        public static readonly string SHOW_ARRANGE_PROGRESS_URL = "ShowArrangeProgress";
        public static readonly string ASP_REDIRECT_URL = "UnityRedirect";
        public static readonly string UPLOAD_UNITY_LOG_URL = "UploadUnityLog";
        public static readonly string GOOGLE_ANALYTICS_URL = "GoogleAnalytics";

        public static readonly string CORRECT_APARTMENT_INFO_URL = "CorrectApartmentInfo";
        public static readonly string SHOW_PRODUCT_DEBUGINFO_URL = "ShowProductDebugInfo";
        public static readonly string UPLOAD_PRODUCT_LIST_URL = "UpdateProductList";
        public static readonly string APPLY_LIGHTMAP_RENDER = "ApplyLightmapRender";

        /// <summary>
        /// Relative paths with no leading slash; most share the Unity/Unity/ prefix.
        /// </summary>
        public static readonly string APPLY_DESIGN_URL = "Unity/Unity/ApplyDesignPush";

        public static readonly string GET_SIMILAR_PRODUCTS_URL = "Unity/Unity/GetSimilarProducts";
        public static readonly string GET_PRODUCT_INFO_URL = "Unity/Unity/GetProductBasicInfo";
        public static readonly string GET_PRODUCT_ATTRIBUTES_URL = "Unity/Unity/GetProductAttributes";
        public static readonly string BOOKMARK_PRODUCT_URL = "Unity/Unity/BookmarkProduct";
        public static readonly string GET_BOOKMARK_PRODUCTS_URL = "Unity/Unity/GetFavouriteProducts";
        public static readonly string SAVE_ARRANGEMENT_URL = "Unity/Unity/SaveUserArrangeFile";
        public static readonly string SAVE_SETTING_URL = "Unity/Unity/SaveSetting";
        /// <summary>
        /// Like LOGIN_URL above, this field and the five after it hold string.Empty instead of a
        /// path.
        /// </summary>
        public static readonly string SHOW_PRODUCT_INFO_URL = string.Empty;
		public static readonly string BOOKMARK_DESIGN_URL = string.Empty;
		public static readonly string UPLOAD_DESIGN_PATCH_URL = string.Empty;
        public static readonly string GET_DESIGN_PATCH_URL = string.Empty;
		public static readonly string GET_WALLPAPER_LIST_URL = string.Empty;
		public static readonly string GET_FLOOR_LIST_URL = string.Empty;
        public static readonly string GET_PRODUCT_BY_ID_URL = "Unity/Unity/GetProductAttributrInfo";
        /// <summary>
        /// A bare name placed among the Unity/Unity/ paths.
        /// </summary>
        public static readonly string ADD_DESIGN_TO_FAVOURITE_URL = "AddDesignToFavourite";
        public static readonly string ADD_TO_SHOPPING_CART_URL = "Unity/Unity/AddToShoppingCart";
        public static readonly string GET_ALL_BRAND = "Unity/Unity/GetAllBrand";
        public static readonly string GET_ALL_CATEGORY = "Unity/Unity/GetAllCategory";
        public static readonly string GET_WEB_CATEGORY = "Unity/Unity/GetWebCategory";
        public static readonly string GET_CATEGORY_PRODUCTS = "Unity/Unity/GetCategoryProducts";
        public static readonly string GET_CATEGORY_ATTRIBUTES = "Unity/Unity/GetCategorySellAttribute";
        public static readonly string GET_UNITY_FILE_CATEGORY = "Unity/Unity/GetUnityFileCategory";
        public static readonly string GET_UNITY_INFO = "Unity/Unity/GetUnityInfo";
        public static readonly string GET_PRODUCT_ALL_PROPERTY = "Unity/Unity/GetProductAllProperty";
        /// <summary>
        /// The second segment is UnitySearch, not Unity, so this path does not share the common
        /// prefix.
        /// </summary>
        public static readonly string KEYWORD_SEARCH = "Unity/UnitySearch/PluginSearch";
        public static readonly string LOGIN = "Unity/Unity/Login";
        /// <summary>
        /// Also leaves the Unity/Unity/ pattern, with Wapbrowser as its second segment.
        /// </summary>
        public static readonly string GET_SCENE_BY_ID = "Unity/Wapbrowser/Unityruntimeparam";
        /// <summary>
        /// A format string: string.Format(PRODUCT_DETAIL_URL_FORMATTER, 42) gives
        /// /ProductInfo/Home/Details?ProductId=42. It and the next field start with a slash, unlike
        /// the paths above.
        /// </summary>
        public static readonly string PRODUCT_DETAIL_URL_FORMATTER = "/ProductInfo/Home/Details?ProductId={0}";
        /// <summary>
        /// Starts with a slash like the formatter above, but has no placeholder to fill.
        /// </summary>
        public static readonly string OPEN_SHOPPING_CART_URL = "/Cart/ShoppingCart/Index";
    }
}
