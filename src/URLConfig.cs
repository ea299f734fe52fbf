/*
 * Collects, as constants, the routes used to reach the server and the app's web pages. Entries
 * without a leading slash are API paths in Area/Controller/Action form. Entries starting with a
 * slash are page paths. Formatter entries carry numbered placeholders such as {0} and {1}, to be
 * filled with string.Format before use. Joining these values with a host or base address is left
 * to the code that uses them.
 */
using System.Xml.Serialization;

public class URLConfig
{
	public const string LOGIN_URL = "Base/LoginAuth/Login";															// 登录
	public const string REGISTER_URL = "Customer/BaseCustomer/Register";											// 注册
	public const string SEND_VERIFICATION_PHONE_URL = "Customer/BaseCustomer/SendRegisterPhone";					// 手机验证码
	public const string SEND_VERIFICATION_EMAIL_URL = "Customer/BaseCustomer/SendRegisterEmail";					// 邮箱验证码

	public const string GET_APP_TUTORIAL_URL = "Unity/Wapbrowser/GetAppTutorial";									// 获取App教程
	public const string GET_APP_MAP_INFO_URL = "Unity/Wapbrowser/GetMap";											// 获取地图信息
	public const string GET_SCHEME_DATA_URL = "Unity/Wapbrowser/Getschemedata";										// 获取动态方案数据
	public const string GET_USER_SCHEME_DATA_URL = "Unity/Wapbrowser/GetUserSchemeData";							// 获取用户方案数据
	public const string GET_UNITY_RUNTIME_PARAM_URL = "Unity/Wapbrowser/Unityruntimeparam";							// 获取运行体验所需要的运行参数
	public const string GET_POLY_SCHEME_URL = "Unity/Wapbrowser/GetPolyScheme";							// 获取组合方案

	/// <summary>
	/// 户型管理.
	/// </summary>
	public const string APARTMENT_MANAGER_HTML = "/app/usercenter/apartmentmanage";
	
	/// <summary>
	/// Page path for requesting a lightmap render of a scheme, in the same slash-prefixed form as
	/// the other page paths.
	/// </summary>
	public const string APARTMENT_RENDER_HTML = "/app/scheme/applyLightmapRender";


	public const string APP_HOMEPAGE = "/app/homepage/index";										// App首页
	public const string APP_LOGIN_HTML = "/app/loginauth/login";											// App登录
	public const string APP_SHOPPING_CART_HTML = "/app/shoppingcart/index";									// App购物车

	public const string ADD_TO_SHOPPING_CART_URL = "Unity/Unity/AddToShoppingCart";									// 添加主商品到购物车
	public const string GET_UNITYSHOPPINGCART_URL = "Unity/Unity/UnityShoppingCart";									// 购物车界面
	public const string FIND_PRO_IS_EXIST_CART_URL = "Unity/Unity/UnityFindProIsExistCart";							// 检查商品是否存在购物车
	public const string UPDATE_CART_QUANTITY_URL = "Unity/Unity/UpdateCartQuantity";								// 更新商品数量
	public const string DELETE_SHOPPINGCART_URL = "Unity/Unity/DeleteShoppingCart";									// 删除购物车商品
	public const string SAVE_UNITY_REQUEST_URL = "Unity/Unity/SaveUnityRequest";									// 保存定制信息和用户Unity客户端参数

	/// <summary>
	/// {0} takes the request key and {1} the verification code.
	/// </summary>
	public const string EXECUTE_UNITY_REQUEST_FORMATTER = "Unity/Unity/UnityConfirmedOrder?key={0}&verifycode={1}";	// 执行Unity客户端请求链接地址

	/// <summary>
	/// {0} takes the product id.
	/// </summary>
	public const string PRODUCT_DETAIL_FORMATTER = "/App/Product/Details?productId={0}";							// 商品详情链接地址

	/// <summary>
	///  key: 	需要转义成utf-8
	/// returnUrl: 也需要转义
	/// </summary>
	public const string WITHOUT_LOGIN_FORMATTER  = "Unity/Unity/ShowCart?key={0}&returnUrl={1}";							// 未登录状态显示购物车
}
