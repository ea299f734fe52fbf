/*
 * Wraps the client's calls to the web back end as static methods that take two routes. Page
 * actions pass positional arguments to Tools_ConnectServer.OpenServerUrl. Data calls go through
 * Request, which packs a flat name/value string array into a ServerPageInOut aimed at
 * RunTimePreference.serverPageBase. Request then runs Tools_ConnectServer.getServerPage as a
 * coroutine on the DownloadManager singleton, together with the caller's callback. Several data
 * calls also pass a generator that builds a local JSON reply with IsError false; for product lists
 * it makes FurnitureData from '/'-separated entries, random prices and attribute combinations from
 * GetFurnitureAttributeTemplate and Combine. The server base in RunTimePreference and the static
 * allData list are the only shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brateza.Melmelio.Model;
using Brateza.Melmelio.Enum;
using Brateza.Web.data;
using Brateza.Web.Enum;
using LitJson;
using UnityEngine;

namespace Brateza.Web {
	/// <summary>
	/// Every member, including the nested class, is static, so the class holds no per-instance
	/// state.
	/// </summary>
	public class WebManager {
		/// <summary>
		/// Request parameter names. Request sends requestDatas as alternating name and value, so
		/// each constant is placed just before its value, e.g. { KEY_CREDENTIAL, token,
		/// KEY_SCENE_ID, sceneID }.
		/// </summary>
		public static readonly string KEY_CREDENTIAL = "key";

		public static readonly string KEY_SCENE_ID = "sceneID";

		public static readonly string KEY_RESPOND_RESULT = "result";

		public static readonly string KEY_PAGE_INDEX = "pageIndex";

		public static readonly string KEY_PAGE_SIZE = "pageSize";

		public static readonly string KEY_PAGE_SIZE_S = "PageSize";

		public static readonly string KEY_PAGE_NUM_S = "PageNum";

		public static readonly string KEY_WORD_S = "KeyWord";

		public static readonly string KEY_USER_NAME = "userName";

		public static readonly string KEY_PASSWORD = "password";

		public static readonly string KEY_SAVE_SETTING = "Setting";

		public static readonly string KEY_QUERY_PARAMETER = "queryInfos";

		public static readonly string KEY_PRODUCT_ID = "ProductId";

		public static readonly string KEY_LAST_PRODUCT_OBJECTID = "LastProductObjectId";

		public static readonly string KEY_THREE_CATE_ID = "ThreeCateID";

		public static readonly string KEY_CATEGORY_ID = "categoryID";

		public static readonly string KEY_ATTRIBUTE_ID = "ProductAttributeId";

		public static readonly string KEY_PREFAB_NAME = "ProductPrefabName";

		public static readonly string KEY_DATAS = "datas";

		public static readonly string KEY_PICTURE_ID = "pictureId";

		public static readonly string KEY_APARTMENT_ID = "apartmentID";

		public static readonly string KEY_REQUEST_ID = "requestId";

		public static readonly string KEY_APARTMENT_SELECT_ROOM = "apartmentRoomName";

		public static readonly string KEY_ARRANGE_DATA = "arrangeData";

		/// <summary>
		/// Values compared against a reply's Message; FEED_BACK_NEED_LOGIN is matched ignoring case
		/// in AddToShoppingCart and BookmarkProduct to call GoToLogin.
		/// </summary>
		public static readonly string FEED_BACK_SUCCESS = "ok";

		public static readonly string FEED_BACK_FAIL = "fail";

		public static readonly string FEED_BACK_NEED_LOGIN = "nologin";

		/// <summary>
		/// Splits one product entry of the form brand/type/prefab into the parts GenFurnitureData
		/// reads by index 0, 1 and 2.
		/// </summary>
		public static readonly char[] PRODUCT_FLAG_SPLITTER = new char[] { '/' };

		/// <summary>
		/// Separates product entries in the query lists of GetProductInfo and ShowProductInfo;
		/// empty pieces are removed, so a trailing ';' or ';;' adds no entry.
		/// </summary>
		public static readonly string ATTRIBUTE_SEPARATOR = ";";

		/// <summary>
		/// Pool from which the GetProductInfoByAttributeID generator picks one item at random.
		/// </summary>
		private static List<FurnitureData> allData = new List<FurnitureData>();

		/// <summary>
		/// Holds the server base address that Request copies into every ServerPageInOut it builds.
		/// </summary>
		public class RunTimePreference {
			public static string furnitureBasePath;

			public static string serverPageBase;

			/// <summary>
			/// A static constructor runs before the first access to any static member, so the base
			/// is set before Request can read it.
			/// </summary>
			static RunTimePreference() {
				ServerPageBase = "www.furniture-store.example";
			}

			/// <summary>
			/// Plain wrapper over serverPageBase. Setting it changes the target of later Request
			/// calls only; a request already built keeps the base copied into its urlBase.
			/// </summary>
			public static string ServerPageBase {
				get {
					return serverPageBase;
				}
				set {
					serverPageBase = value;
				}
			}
		}

		/// <summary>
		/// Arguments are positional, so their order in the array is the order OpenServerUrl
		/// receives them.
		/// </summary>
		public static void PopupShareDesign(string backgroundImageData, string imageData, string sceneID) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.SHARE_DESIGN_URL, new object[] {
				backgroundImageData,
				imageData,
				sceneID
			});
		}

		public static void PopupShareProduct(string backgroundImageData, string brand, string type, string prefab) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.SHARE_PRODUCT_URL, new object[] {
				backgroundImageData,
				brand,
				type,
				prefab
			});
		}

		public static void PopupShareCustomDesign(string backgroundImageData, string imageData, string sceneID) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.SHARE_MY_DESIGN_URL, new object[] {
				backgroundImageData,
				imageData,
				sceneID
			});
		}

		/// <summary>
		/// Reads trans.localPosition at call time and sends that Vector3 as the fourth argument; a
		/// null trans throws before anything is sent.
		/// </summary>
		public static void SharePhoto(string backgroundImageData, string imageData, string sceneID, Transform trans) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.SHARE_PHOTO_URL, new object[] {
				backgroundImageData,
				imageData,
				sceneID,
				trans.localPosition
			});
		}

		public static void PopupUploadFloorPlan(string backgroundImageData) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.UPLOAD_FLOORPLAN_URL, new object[] {
				backgroundImageData
			});
		}

		public static void PopupAddDesignToFavourite(string backgroundImageData, string token, string sceneID) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.ADD_DESIGN_TO_FAVOURITE_URL, new object[] {
				backgroundImageData,
				token,
				sceneID
			});
		}

		/// <summary>
		/// The array order is token, apartmentID, sceneID, historyFlag, which differs from the
		/// parameter order. historyFlag is the word history when withHistory is true and
		/// string.Empty otherwise.
		/// </summary>
		public static void Apply3DExperience(string token, string sceneID, string apartmentID, bool withHistory = false) {
			string historyFlag = (!withHistory) ? string.Empty : "history";
			Tools_ConnectServer.OpenServerUrl(ServerURLs.APPLY_3D_EXPERIENCE_URL, new object[] {
				token,
				apartmentID,
				sceneID,
				historyFlag
			});
		}

		/// <summary>
		/// Gives an empty argument array, so only the URL constant is passed.
		/// </summary>
		public static void ShowArrangeProgress() {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.SHOW_ARRANGE_PROGRESS_URL, new object[] {
			});
		}

		public static void AspRedirect(string pageName) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.ASP_REDIRECT_URL, new object[] {
				pageName
			});
		}

		/// <summary>
		/// Serializes the log with LitJson and Base64-encodes its bytes, so the JSON travels as a
		/// single argument. Encoding.ASCII replaces any non-ASCII character, for example in
		/// Message, with '?' before encoding.
		/// </summary>
		public static void UploadUnityLog(UnityLog unityLog) {
			string json = JsonMapper.ToJson(unityLog);
			byte[] bytes = Encoding.ASCII.GetBytes(json);
			string base64 = Convert.ToBase64String(bytes);
			Tools_ConnectServer.OpenServerUrl(ServerURLs.UPLOAD_UNITY_LOG_URL, new object[] {
				base64
			});
		}

		/// <summary>
		/// Fills a UnityLog from the three values and defers to the overload above, so both
		/// overloads send the same form.
		/// </summary>
		public static void UploadUnityLog(UnityLogType logType, string sceneID, string msg) {
			UnityLog unityLog = new UnityLog {
				LogType = logType,
				SceneID = sceneID,
				Message = msg
			};
			WebManager.UploadUnityLog(unityLog);
		}

		public static void GoogleAnalytics(string keyWord) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.GOOGLE_ANALYTICS_URL, new object[] {
				keyWord
			});
		}

		public static void CorrectApartmentInfo(string token, string sceneID, string apartmentID, string roomName) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.CORRECT_APARTMENT_INFO_URL, new object[] {
				token,
				sceneID,
				apartmentID,
				roomName
			});
		}

		/// <summary>
		/// Takes already-serialized product data as one string and forwards it unchanged.
		/// </summary>
		public static void ShowProductDebugInfo(string furnitureData) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.SHOW_PRODUCT_DEBUGINFO_URL, new object[] {
				furnitureData
			});
		}

		public static void UploadProductList(string furnitureDatas) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.UPLOAD_PRODUCT_LIST_URL, new object[] {
				furnitureDatas
			});
		}

		public static void GoToLogin() {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.GO_TO_LOGIN, new object[] {
			});
		}

		public static void PopupHtml(string page) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.POP_UP_HTML_PAGE, new object[] {
				page
			});
		}

		/// <summary>
		/// Sends five name/value pairs and no binary data. The generator returns a
		/// JsonModel&lt;string&gt; with IsError false and no Data.
		/// </summary>
		public static void ApplyDesign(string token, string sceneID, string pictureID, string apartmentID, string selectRoom, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.APPLY_DESIGN_URL, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_SCENE_ID,
				sceneID,
				WebManager.KEY_PICTURE_ID,
				pictureID,
				WebManager.KEY_APARTMENT_ID,
				apartmentID,
				WebManager.KEY_APARTMENT_SELECT_ROOM,
				selectRoom
			}, null, serverResponded, (string[] para) => {
				JsonModel<string> jsonModel = new JsonModel<string>();
				jsonModel.IsError = false;
				return JsonMapper.ToJson(jsonModel);
			}, null);
		}

		/// <summary>
		/// Same shape as ApplyDesign, with four name/value pairs. arrangeData goes as one string
		/// value and must already be serialized by the caller.
		/// </summary>
		public static void SaveArrangement(string token, string sceneID, string requestID, string arrangeData, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.SAVE_ARRANGEMENT_URL, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_SCENE_ID,
				sceneID,
				WebManager.KEY_REQUEST_ID,
				requestID,
				WebManager.KEY_ARRANGE_DATA,
				arrangeData
			}, null, serverResponded, (string[] para) => {
				JsonModel<string> jsonModel = new JsonModel<string>();
				jsonModel.IsError = false;
				return JsonMapper.ToJson(jsonModel);
			}, null);
		}

		/// <summary>
		/// Sends the whole Setting as one JSON string under KEY_SAVE_SETTING, with no callback and
		/// no generator, so the caller receives no result.
		/// </summary>
		public static void SaveSetting(Setting setting) {
			string settingJson = JsonMapper.ToJson(setting);
			WebManager.Request(ServerURLs.SAVE_SETTING_URL, new string[] {
				WebManager.KEY_SAVE_SETTING,
				settingJson
			}, null, null, null, null);
		}

		/// <summary>
		/// Wraps serverResponded. The reply is parsed as JsonModel&lt;object&gt;. An error whose
		/// Message is nologin, in any letter case, leads to GoToLogin; any other error is dropped.
		/// Only a non-error reply reaches the caller.
		/// </summary>
		public static void AddToShoppingCart(string token, string productID, string productAttributeID, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.ADD_TO_SHOPPING_CART_URL, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_PRODUCT_ID,
				productID,
				WebManager.KEY_ATTRIBUTE_ID,
				productAttributeID
			}, null, delegate(ServerPageInOut pageInOut) {
				// Only a successful response is parsed and passed on; a failed one is dropped
				// without a callback.
				if(pageInOut.ResponseType == ServerResponse.Success) {
					JsonModel<object> jsonModel = JsonMapper.ToObject<JsonModel<object>>(pageInOut.result);
					if(jsonModel.IsError) {
						if(jsonModel.Message.Equals(WebManager.FEED_BACK_NEED_LOGIN, StringComparison.OrdinalIgnoreCase)) {
							WebManager.GoToLogin();
						}
					} else {
						serverResponded(pageInOut);
					}
				}
			}, (string[] para) => {
				JsonModel<string> jsonModel = new JsonModel<string>();
				jsonModel.IsError = false;
				return JsonMapper.ToJson(jsonModel);
			}, null);
		}

		public static void ApplyLightmapRender(string token, string sceneID, string requestId) {
			Tools_ConnectServer.OpenServerUrl(ServerURLs.APPLY_LIGHTMAP_RENDER, new object[] {
				token,
				sceneID,
				requestId
			});
		}

		/// <summary>
		/// Paging numbers go as decimal strings, e.g. pageIndex 3 as "3". The generator returns an
		/// empty PageResult with IsError false.
		/// </summary>
		public static void GetSimilarProducts(string token, string threeCateID, string attributeID, string lastProductObjectID, int pageIndex, int pageSize, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_SIMILAR_PRODUCTS_URL, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_THREE_CATE_ID,
				threeCateID,
				WebManager.KEY_ATTRIBUTE_ID,
				attributeID,
				WebManager.KEY_PAGE_INDEX,
				pageIndex.ToString(),
				WebManager.KEY_PAGE_SIZE,
				pageSize.ToString(),
				WebManager.KEY_LAST_PRODUCT_OBJECTID,
				lastProductObjectID.ToString()
			}, null, serverResponded, (string[] para) => {
				JsonModel<PageResult<FurnitureData>> jsonModel = new JsonModel<PageResult<FurnitureData>>();
				PageResult<FurnitureData> pageResult = new PageResult<FurnitureData>();
				jsonModel.Data = pageResult;
				jsonModel.IsError = false;
				return JsonMapper.ToJson(jsonModel);
			}, null);
		}

		/// <summary>
		/// queryList holds ';'-separated entries of the form brand/type/prefab. The generator
		/// builds one page of made-up FurnitureData; for "a/b/c;d/e/f" it yields two items with IDs
		/// "0" and "1", Count 2 and PageCount 1.
		/// </summary>
		public static void GetProductInfo(string token, string queryList, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_PRODUCT_INFO_URL, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_QUERY_PARAMETER,
				queryList
			}, null, serverResponded, (string[] para) => {
				JsonModel<PageResult<FurnitureData>> jsonModel = new JsonModel<PageResult<FurnitureData>>();
				PageResult<FurnitureData> pageResult = new PageResult<FurnitureData>();
				jsonModel.IsError = false;
				string[] entries = queryList.Split(new string[] {
					WebManager.ATTRIBUTE_SEPARATOR
			}, StringSplitOptions.RemoveEmptyEntries);
				// A new template is built on each call, so the random labels differ between calls
				// but are shared by all items in one reply.
				Dictionary<string, List<FurnitureAttribute>> furnitureAttributeTemplate = WebManager.GetFurnitureAttributeTemplate();
				List<List<FurnitureAttribute>> combinations = WebManager.Combine(furnitureAttributeTemplate);
				FurnitureData[] furnitureDatas = new FurnitureData[entries.Length];
				for(int j = 0; j < entries.Length; j++) {
					string entry = entries[j];
					// Combinations are reused round robin, so product j gets combination j %
					// combinations.Count; with 125 combinations, product 125 gets the same
					// attributes as product 0. Each entry must split on '/' into at least three
					// parts, or GenFurnitureData throws.
					FurnitureData furnitureData = WebManager.GenFurnitureData(j.ToString(), furnitureAttributeTemplate, combinations[j % combinations.Count], entry.Split(WebManager.PRODUCT_FLAG_SPLITTER));
					furnitureDatas[j] = furnitureData;
				}
				pageResult.Datas = furnitureDatas;
				pageResult.Count = furnitureDatas.Length;
				pageResult.PageCount = 1;
				jsonModel.Data = pageResult;
				return JsonMapper.ToJson(jsonModel);
			}, null);
		}

		/// <summary>
		/// The generator builds its local reply from showList in the same way GetProductInfo does
		/// from queryList; only the URL differs.
		/// </summary>
		public static void ShowProductInfo(string token, string showList, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.SHOW_PRODUCT_INFO_URL, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_QUERY_PARAMETER,
				showList
			}, null, serverResponded, (string[] para) => {
				JsonModel<PageResult<FurnitureData>> jsonModel = new JsonModel<PageResult<FurnitureData>>();
				PageResult<FurnitureData> pageResult = new PageResult<FurnitureData>();
				jsonModel.IsError = false;
				string[] entries = showList.Split(new string[] {
					WebManager.ATTRIBUTE_SEPARATOR
			}, StringSplitOptions.RemoveEmptyEntries);
				Dictionary<string, List<FurnitureAttribute>> furnitureAttributeTemplate = WebManager.GetFurnitureAttributeTemplate();
				List<List<FurnitureAttribute>> combinations = WebManager.Combine(furnitureAttributeTemplate);
				FurnitureData[] furnitureDatas = new FurnitureData[entries.Length];
				for(int j = 0; j < entries.Length; j++) {
					string entry = entries[j];
					// j becomes the item ID and selects combination j % combinations.Count, so
					// entries past the 125th reuse earlier attribute lists. Every entry needs at
					// least two '/' separators.
					FurnitureData furnitureData = WebManager.GenFurnitureData(j.ToString(), furnitureAttributeTemplate, combinations[j % combinations.Count], entry.Split(WebManager.PRODUCT_FLAG_SPLITTER));
					furnitureDatas[j] = furnitureData;
				}
				pageResult.Datas = furnitureDatas;
				pageResult.Count = furnitureDatas.Length;
				pageResult.PageCount = 1;
				jsonModel.Data = pageResult;
				return JsonMapper.ToJson(jsonModel);
			}, null);
		}

		/// <summary>
		/// The generator ignores productID and attributeID and returns an item of allData at a
		/// random index. Random.Range with int arguments excludes the upper bound, so for a
		/// non-empty list the index lies between 0 and Count - 1.
		/// </summary>
		public static void GetProductInfoByAttributeID(string token, string productID, string attributeID, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_PRODUCT_BY_ID_URL, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_PRODUCT_ID,
				productID,
				WebManager.KEY_ATTRIBUTE_ID,
				attributeID
			}, null, serverResponded, (string[] para) => {
				int index = UnityEngine.Random.Range(0, WebManager.allData.Count);
				JsonModel<FurnitureData> jsonModel = new JsonModel<FurnitureData>();
				FurnitureData data = WebManager.allData[index];
				jsonModel.Data = data;
				jsonModel.IsError = false;
				return JsonMapper.ToJson(jsonModel);
			}, null);
		}

		/// <summary>
		/// The generator sets only attributes and attributeTemplates on the returned item;
		/// productID and prefabName do not affect it.
		/// </summary>
		public static void GetProductAttributesByID(string token, string productID, string prefabName, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_PRODUCT_ATTRIBUTES_URL, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_PRODUCT_ID,
				productID,
				WebManager.KEY_PREFAB_NAME,
				prefabName
			}, null, serverResponded, (string[] para) => {
				JsonModel<FurnitureData> jsonModel = new JsonModel<FurnitureData>();
				jsonModel.IsError = false;
				Dictionary<string, List<FurnitureAttribute>> furnitureAttributeTemplate = WebManager.GetFurnitureAttributeTemplate();
				List<List<FurnitureAttribute>> combinations = WebManager.Combine(furnitureAttributeTemplate);
				// combinations[0] is the combination of the first value of every attribute type.
				FurnitureData data = new FurnitureData {
					attributes = combinations[0],
					attributeTemplates = furnitureAttributeTemplate
				};
				jsonModel.Data = data;
				return JsonMapper.ToJson(jsonModel);
			}, null);
		}

		/// <summary>
		/// The key argument is sent under KEY_CREDENTIAL. No generator is given, so there is no
		/// local reply.
		/// </summary>
		public static void GetAttributeProducts(string key, string ProductId, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_PRODUCT_ALL_PROPERTY, new string[] {
				WebManager.KEY_CREDENTIAL,
				key,
				WebManager.KEY_PRODUCT_ID,
				ProductId
			}, null, serverResponded, null, null);
		}

		/// <summary>
		/// Unlike AddToShoppingCart, this parses every reply without first checking ResponseType.
		/// Login handling and the dropping of other errors are the same.
		/// </summary>
		public static void BookmarkProduct(string token, string productID, string attributeID, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.BOOKMARK_PRODUCT_URL, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_PRODUCT_ID,
				productID,
				WebManager.KEY_ATTRIBUTE_ID,
				attributeID
			}, null, delegate(ServerPageInOut pageInOut) {
				JsonModel<object> jsonModel = JsonMapper.ToObject<JsonModel<object>>(pageInOut.result);
				if(jsonModel.IsError) {
					if(jsonModel.Message.Equals(WebManager.FEED_BACK_NEED_LOGIN, StringComparison.OrdinalIgnoreCase)) {
						WebManager.GoToLogin();
					}
				} else {
					serverResponded(pageInOut);
				}
			}, (string[] para) => {
				JsonModel<string> jsonModel = new JsonModel<string>();
				jsonModel.IsError = false;
				return JsonMapper.ToJson(jsonModel);
			}, null);
		}

		public static void GetBookmarkProducts(string token, int pageIndex, int pageSize, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_BOOKMARK_PRODUCTS_URL, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_PAGE_INDEX,
				pageIndex.ToString(),
				WebManager.KEY_PAGE_SIZE,
				pageSize.ToString()
			}, null, serverResponded, (string[] para) => {
				JsonModel<PageResult<FurnitureData>> jsonModel = new JsonModel<PageResult<FurnitureData>>();
				PageResult<FurnitureData> pageResult = new PageResult<FurnitureData>();
				jsonModel.Data = pageResult;
				jsonModel.IsError = false;
				return JsonMapper.ToJson(jsonModel);
			}, null);
		}

		public static void GetBrands(string token, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_ALL_BRAND, new string[] {
				WebManager.KEY_CREDENTIAL,
				token
			}, null, serverResponded, null, null);
		}

		/// <summary>
		/// user and password are sent as ordinary name/value entries under userName and password,
		/// with no generator.
		/// </summary>
		public static void Login(string user, string password, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.LOGIN, new string[] {
				WebManager.KEY_USER_NAME,
				user,
				WebManager.KEY_PASSWORD,
				password
			}, null, serverResponded, null, null);
		}

		public static void GetAllCategory(string token, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_ALL_CATEGORY, new string[] {
				WebManager.KEY_CREDENTIAL,
				token
			}, null, serverResponded, null, null);
		}

		public static void GetWebCategory(string token, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_WEB_CATEGORY, new string[] {
				WebManager.KEY_CREDENTIAL,
				token
			}, null, serverResponded, null, null);
		}

		/// <summary>
		/// Category and paging values are sent with no generator, so results come only from the
		/// server.
		/// </summary>
		public static void GetCategoryProducts(string token, string categoryID, int pageIndex, int pageSize, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_CATEGORY_PRODUCTS, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_CATEGORY_ID,
				categoryID,
				WebManager.KEY_PAGE_INDEX,
				pageIndex.ToString(),
				WebManager.KEY_PAGE_SIZE,
				pageSize.ToString()
			}, null, serverResponded, null, null);
		}

		public static void GetCategorySellAttribute(string token, string categoryID, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_CATEGORY_ATTRIBUTES, new string[] {
				WebManager.KEY_CREDENTIAL,
				token,
				WebManager.KEY_CATEGORY_ID,
				categoryID
			}, null, serverResponded, null, null);
		}

		/// <summary>
		/// Uses literal lower-case parameter names instead of the KEY_ constants. bool.ToString
		/// yields True or False, so onSaleOnly set to true is sent as the value True.
		/// </summary>
		public static void ProductSearch(int pagesize, int pagenum, string typeId, string orderby, string expression, string keyword, string tradeMarkId, bool onSaleOnly, bool IsLastWeekOnly, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.KEYWORD_SEARCH, new string[] {
				"pagesize",
				pagesize.ToString(),
				"pagenum",
				pagenum.ToString(),
				"typeId",
				typeId,
				"orderby",
				orderby,
				"express",
				expression,
				"keyword",
				keyword,
				"tradeMarkId",
				tradeMarkId,
				"issell",
				onSaleOnly.ToString(),
				"timeRange",
				IsLastWeekOnly.ToString()
			}, null, serverResponded, null, null);
		}

		/// <summary>
		/// Passes null for requestDatas, so the ServerPageInOut carries a null param.
		/// </summary>
		public static void GetUnityFileCategory(Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_UNITY_FILE_CATEGORY, null, null, serverResponded, null, null);
		}

		/// <summary>
		/// arrangeStep is sent as its underlying integer; an enum member whose value is 2 goes as
		/// "2".
		/// </summary>
		public static void GetScene(string designID, string apartmentID, ArrangeStep arrangeStep, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_SCENE_BY_ID, new string[] {
				"sceneId",
				designID,
				"apartmentId",
				apartmentID,
				"arrangeStep",
				((int)arrangeStep).ToString()
			}, null, serverResponded, null, null);
		}

		public static void GetUnityInfo(string categoryName, int pageIndex, int pageSize, Action<ServerPageInOut> serverResponded) {
			WebManager.Request(ServerURLs.GET_UNITY_INFO, new string[] {
				"categoryName",
				categoryName,
				WebManager.KEY_PAGE_INDEX,
				pageIndex.ToString(),
				WebManager.KEY_PAGE_SIZE,
				pageSize.ToString()
			}, null, serverResponded, null, null);
		}

		/// <summary>
		/// Every data call funnels through here. requestDatas alternates name and value, and
		/// postData maps names to binary content. The method returns once the coroutine is started,
		/// and serverResponded is handed to getServerPage with the request. Callers therefore get
		/// nothing on return. gener and wakeUpdateEditor are accepted here alongside the request
		/// values.
		/// </summary>
		public static void Request(string relativeURL, string[] requestDatas, Dictionary<string, byte[]> postData, Action<ServerPageInOut> serverResponded, ServerPageInOut.DefParamGener gener = null, Action wakeUpdateEditor = null) {
			ServerPageInOut serverPageInOut = new ServerPageInOut();
			// Reads the field directly, so the base current at this moment is copied into this
			// request.
			serverPageInOut.urlBase = WebManager.RunTimePreference.serverPageBase;
			serverPageInOut.param = requestDatas;
			serverPageInOut.serverPage = relativeURL;
			serverPageInOut.binaryData = postData;
			// The coroutine runs on the DownloadManager singleton's MonoBehaviour, so the request
			// continues only while that object exists and is active.
			Singleton<DownloadManager>.Instance.StartCoroutine(Tools_ConnectServer.getServerPage(serverPageInOut, serverResponded));
		}

		/// <summary>
		/// Builds three attribute types with five entries each. Each entry's Lable and ID are the
		/// same random number: 0 to 99 for the first type, 100 to 199 for the second, and 200 to
		/// 299 for the third. Each value is drawn on its own, so labels can repeat within one type.
		/// </summary>
		private static Dictionary<string, List<FurnitureAttribute>> GetFurnitureAttributeTemplate() {
			Dictionary<string, List<FurnitureAttribute>> template = new Dictionary<string, List<FurnitureAttribute>>();
			List<FurnitureAttribute> attributes = new List<FurnitureAttribute>();
			string attributeType = "颜色";
			for(int i = 0; i < 5; i++) {
				FurnitureAttribute furnitureAttribute = new FurnitureAttribute();
				furnitureAttribute.AttributeType = attributeType;
				furnitureAttribute.Lable = UnityEngine.Random.Range(0, 100).ToString();
				furnitureAttribute.ID = furnitureAttribute.Lable;
				attributes.Add(furnitureAttribute);
			}
			template.Add(attributeType, attributes);
			attributes = new List<FurnitureAttribute>();
			attributeType = "材质";
			for(int j = 0; j < 5; j++) {
				FurnitureAttribute furnitureAttribute = new FurnitureAttribute();
				furnitureAttribute.AttributeType = attributeType;
				furnitureAttribute.Lable = UnityEngine.Random.Range(100, 200).ToString();
				furnitureAttribute.ID = furnitureAttribute.Lable;
				attributes.Add(furnitureAttribute);
			}
			template.Add(attributeType, attributes);
			attributes = new List<FurnitureAttribute>();
			attributeType = "尺寸";
			for(int k = 0; k < 5; k++) {
				FurnitureAttribute furnitureAttribute = new FurnitureAttribute();
				furnitureAttribute.AttributeType = attributeType;
				furnitureAttribute.Lable = UnityEngine.Random.Range(200, 300).ToString();
				furnitureAttribute.ID = furnitureAttribute.Lable;
				attributes.Add(furnitureAttribute);
			}
			template.Add(attributeType, attributes);
			return template;
		}

		/// <summary>
		/// Builds the cartesian product of the attribute lists, one entry per combination, in the
		/// dictionary's key enumeration order. Each inner list holds one attribute from every key.
		/// With three keys of five values each this yields 5 * 5 * 5 = 125 combinations of three
		/// attributes. An empty dictionary makes keys[0] throw.
		/// </summary>
		private static List<List<FurnitureAttribute>> Combine(Dictionary<string, List<FurnitureAttribute>> dictFurnitureAttributes) {
			// keys[0] seeds the combinations, and each later key multiplies their count by the
			// size of the first list.
			List<string> keys = dictFurnitureAttributes.Keys.ToList();
			int keyCount = keys.Count;
			List<List<FurnitureAttribute>> combinations = new List<List<FurnitureAttribute>>();
			List<List<FurnitureAttribute>> nextCombinations = new List<List<FurnitureAttribute>>();
			List<FurnitureAttribute> firstValues = dictFurnitureAttributes[keys[0]];
			int firstCount = firstValues.Count;
			// Starts with one single-item list per value of the first key, e.g. 5 lists of one
			// attribute.
			for(int i = 0; i < firstCount; i++) {
				List<FurnitureAttribute> combination = new List<FurnitureAttribute>();
				combination.Add(firstValues[i]);
				combinations.Add(combination);
			}
			// Each pass adds one value of key j to every existing combination. With 5 values per
			// key, pass 1 gives 25 lists of two, and pass 2 gives 125 lists of three.
			for(int j = 1; j < keyCount; j++) {
				string key = keys[j];
				List<FurnitureAttribute> values = dictFurnitureAttributes[key];
				int combinationCount = combinations.Count;
				for(int k = 0; k < combinationCount; k++) {
					// The inner bound is the size of the first key's list, not values.Count, so
					// every later list is assumed to have at least as many entries as the first. A
					// shorter list throws; extra entries in a longer one are never used.
					for(int l = 0; l < firstCount; l++) {
						List<FurnitureAttribute> extended = new List<FurnitureAttribute>();
						// Copies the prefix into a new list so that combinations sharing a prefix
						// do not share a list object; the FurnitureAttribute objects themselves
						// are shared.
						extended.AddRange(combinations[k]);
						extended.Add(values[l]);
						nextCombinations.Add(extended);
					}
				}
				// nextCombinations is the work buffer for the next round; it is copied into
				// combinations and cleared so each pass extends the combinations built so far by
				// one more key.
				combinations.Clear();
				combinations.AddRange(nextCombinations);
				nextCombinations.Clear();
			}
			return combinations;
		}

		/// <summary>
		/// productFlats needs at least three entries: 0 is brand, 1 is type and 2 is prefabName;
		/// further parts are ignored. attributes and dictTemplate are stored as references, so
		/// items built from the same combination share one list.
		/// </summary>
		private static FurnitureData GenFurnitureData(string productID, Dictionary<string, List<FurnitureAttribute>> dictTemplate, List<FurnitureAttribute> attributes, string[] productFlats) {
			FurnitureData furnitureData = new FurnitureData();
			furnitureData.brand = productFlats[0];
			furnitureData.type = productFlats[1];
			furnitureData.prefabName = productFlats[2];
			furnitureData.ID = productID;
			furnitureData.attributes = attributes;
			// price and actualPrice are drawn independently from 100 to 999, so actualPrice can
			// end up above price.
			furnitureData.price = UnityEngine.Random.Range(100, 1000);
			furnitureData.actualPrice = UnityEngine.Random.Range(100, 1000);
			furnitureData.attributeTemplates = dictTemplate;
			return furnitureData;
		}
	}
}
