/*
 * Wraps the shop server's HTTP endpoints for the Unity client. Each public call starts a coroutine
 * on the caller's MonoBehaviour, posts form fields to SERVER_DEFAULT plus a relative path, and
 * hands the reply text to a callback. Request builds the form from alternating key/value strings
 * and passes null to the callback on any transport error. Login, Register and SendVerification
 * route the text through ResponseProcess, which separates transport errors, handler exceptions and
 * normal replies. The cart and scheme calls parse the JSON envelope themselves and call back only
 * on success. Assigning SERVER_DEFAULT notifies listeners through onUpdateServerDefault.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brateza.Web;
using UnityEngine;
using LitJson;
using Brateza.Melmelio.Model;
using AppModels;

public class SimpleWebManager
{
    /// <summary>
    /// Form field names for the login post. The register group below uses different names for the
    /// same data, so the two groups are not interchangeable.
    /// </summary>
    public const string KEY_ACCOUNT_LOGIN = "mynamelogin";
    public const string KEY_PASSWORD_LOGIN = "passwordlogin";
    private const string KEY_ISREMEMBERLOGIN_LOGIN  = "isRememberlogin";
    private const string KEY_VERIFYCODE_LOGIN = "verifyCodelogin";

    public const string KEY_ACCOUNT_REGISTER = "myname";
    public const string KEY_PASSWORD_REGISTER = "password";
    public const string KEY_IDENTIFYCODE_REGISTER = "identifycode";
    private const string KEY_PASSWORD2_REGISTER = "confirmPwd";
    private const string KEY_ISAGREE_REGISTER = "IsAgree";
    private const string KEY_SESSIONID_REGISTER = "sessionId";
    
    
    /// <summary>
    /// Success text checked against Message by the cart update and delete calls. The account
    /// replies are checked against FEED_BACK_SUCCESS ("ok") instead, so each endpoint family has
    /// its own success word.
    /// </summary>
    private const string MSG_OK = "success";
    private const string KEY_ATTRIBUTE_ID = "ProductAttributeId";
    private const string KEY_PRODUCT_ID = "ProductId";
    private const string KEY_CARTID = "cartId";
    private const string KEY_CARTIDS = "cartIds";
    private const string KEY_QUANTITY = "quantity";
    private const string KEY_KEYWORD = "keyword";
    private const string KEY_PAGESIZE = "pageSize";
    private const string KEY_PAGEINDEX = "pageIndex";

    /// <summary>
    /// Listeners called after SERVER_DEFAULT is assigned, so they already read the new value. Only
    /// assignment through the property triggers them; writing the backing field directly does not.
    /// </summary>
    public static Action onUpdateServerDefault;

    /// <summary>
    /// Base address ending in '/'. GetAbsUrl concatenates without adding a separator, so relative
    /// paths must not start with one.
    /// </summary>
    static string serverDefault = "http://www.furniture-shop.example/";
    public static string SERVER_DEFAULT
    {
        get
        {
            return serverDefault;
        }
        set
        {
            serverDefault = value;
            if(onUpdateServerDefault != null)
            {
                onUpdateServerDefault();
            }
        }
    }

    public static readonly string KEY_CREDENTIAL = "key";
    public static readonly string KEY_SCENE_ID = "sceneID";

    /// <summary>
    /// Compared with a reply's Message after trimming and ignoring case; see IsMessageOK.
    /// </summary>
    public static readonly string FEED_BACK_SUCCESS = "ok";
    public static readonly string FEED_BACK_FAIL = "fail";
    public static readonly string FEED_BACK_NEED_LOGIN = "nologin";

    /// <summary>
    /// Trims surrounding whitespace and compares ignoring case, so " OK\n" passes. A null msg
    /// throws NullReferenceException, which inside ResponseProcess is reported as onException.
    /// </summary>
    static bool IsMessageOK(string msg)
    {
        return msg.Trim().Equals(FEED_BACK_SUCCESS, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Parses only the envelope, with an untyped Data, so any payload shape is accepted. If the
    /// mapper throws on the body, ResponseProcess reports it as onException rather than onFail.
    /// </summary>
    static bool IsResponseMessageOK(string response)
    {
        JsonModel<object> model = JsonMapper.ToObject<JsonModel<object>>(response);
        return IsMessageOK(model.Message);
    }

    /// <summary>
    /// Reads SERVER_DEFAULT at call time, so a request started after the server changes goes to the
    /// new address.
    /// </summary>
    public static string GetAbsUrl(string relUrl)
    {
        return SERVER_DEFAULT + relUrl;
    }

    /// <summary>
    /// GET variant. Yielding the WWW object resumes the coroutine once the download finishes.
    /// processFunc gets the body text on success and null on any error, so callers treat null as a
    /// transport failure.
    /// </summary>
    public static IEnumerator Request(string relUrl, Action<string> processFunc)
    {
        string url = GetAbsUrl(relUrl);
        WWW w = new WWW(url);
        yield return w;
        // Every reply is logged, with its error text and body.
        Debug.Log(url + "error : " + w.error + " text:" + w.text);
        if (processFunc != null)
        {
            if (w != null && string.IsNullOrEmpty(w.error))
            {
                processFunc(w.text);
            }
            else
            {
                processFunc(null);
            }
        }
    }

    /// <summary>
    /// Same as the GET Request but takes a full URL, so SERVER_DEFAULT is not applied.
    /// </summary>
    public static IEnumerator RequestAbsUrl(string absUrl, Action<string> processFunc)
    {
        WWW w = new WWW(absUrl);
        yield return w;
        Debug.Log(absUrl + "error : " + w.error + " text:" + w.text);
        if (processFunc != null)
        {
            if (w != null && string.IsNullOrEmpty(w.error))
            {
                processFunc(w.text);
            }
            else
            {
                processFunc(null);
            }
        }
    }

    /// <summary>
    /// POST variant used by every endpoint method below. Params alternates field name and field
    /// value.
    /// </summary>
    public static IEnumerator Request(string relUrl, Action<string> processFunc, params string[] Params)
    {
        string url = GetAbsUrl(relUrl);
        WWWForm form = new WWWForm();
        // Integer division pairs names with values. With five strings, two fields are added and
        // the last one is dropped.
        int paramCount = Params.Length/2;
        for (int i=0;i<paramCount;i++)
        {
            string fieldName = Params[i*2];
            string fieldValue = Params[i*2+1];
            form.AddField(fieldName, fieldValue);
        }
        // Passing a form makes WWW send a POST instead of a GET.
        WWW w = new WWW(url, form);
        yield return w;

        Debug.Log(url + "error : " + w.error + " text:" + w.text);
        if (processFunc != null)
        {
            if (w != null && string.IsNullOrEmpty(w.error))
            {
                processFunc(w.text);
            }
            else
            {
                processFunc(null);
            }
        }
    }


    /// <summary>
    /// Posts the account and password with remember-me set to "0" and a fixed verification value.
    /// onSuccess or onFail receives the raw reply text, depending on whether its Message is "ok".
    /// </summary>
    public static void Login(MonoBehaviour coroutineBehaviour, string account, string psw
                            , Action<string> onSuccess, Action<string> onFail, Action onException, Action onDisconnect)
    {
        coroutineBehaviour.StartCoroutine(Request("Base/LoginAuth/Login", delegate(string txt)
                 {
                     Action<string> processFunc = delegate(string msg)
                     {
                         if (IsResponseMessageOK(msg))
                         {
                             if (onSuccess != null)
                             {
                                 onSuccess(msg);
                             }
                         }
                         else
                         {
                             if (onFail != null)
                             {
                                 onFail(msg);
                             }
                         }
                     };
                     // A null txt (transport error) goes to onDisconnect. An exception thrown
                     // while parsing, or inside onSuccess or onFail, goes to onException.
                     ResponseProcess process = new ResponseProcess(processFunc, onException, onDisconnect);

                     process.Process(txt);
                 }
                                          , new String[]{
                    KEY_ACCOUNT_LOGIN, account,
                    KEY_PASSWORD_LOGIN, psw,
                    KEY_ISREMEMBERLOGIN_LOGIN, "0",
                    KEY_VERIFYCODE_LOGIN,"!@#$"
                }));
    }

    /// <summary>
    /// Sends psw as both password and confirmation, so the two always match. It also sends a fixed
    /// session value and sets the agreement flag to "1". Results are dispatched the same way as in
    /// Login.
    /// </summary>
    public static void Register(MonoBehaviour coroutineBehaviour
                   ,string account, string psw, string verification
                   ,Action<string> onSuccess, Action<string> onFail, Action onException, Action onDisconnect)
    {  
      coroutineBehaviour.StartCoroutine(Request("Customer/BaseCustomer/Register", delegate (string txt)
      {
          Action<string> processFunc = delegate (string msg)
          {
              if (IsResponseMessageOK(msg))
              {
                  if (onSuccess != null)
                  {
                      onSuccess(msg);
                  }
              }
              else
              {
                  if (onFail != null)
                  {
                      onFail(msg);
                  }
              }
          };
          ResponseProcess process = new ResponseProcess(processFunc, onException, onDisconnect);

          process.Process(txt);
      }
      , new String[]{
                    KEY_ACCOUNT_REGISTER, account,
                    KEY_PASSWORD_REGISTER, psw,
                    KEY_PASSWORD2_REGISTER, psw,
                    KEY_IDENTIFYCODE_REGISTER, verification,
                    KEY_SESSIONID_REGISTER, "default",
                    KEY_ISAGREE_REGISTER, "1"
                }));
        
    }

    //account account phone or email
    public static void SendVerification(MonoBehaviour coroutineBehaviour ,string account,bool isEmail
                        , Action onSuccess, Action onFail, Action onException, Action onDisconnect)
     {
        // The same flag picks both the endpoint and the field name, so an email address is always
        // posted as "email" and a phone number as "phone".
        string relUrl = isEmail ? "Customer/BaseCustomer/SendRegisterEmail" : "Customer/BaseCustomer/SendRegisterPhone";
        string key = isEmail ? "email" : "phone";
        coroutineBehaviour.StartCoroutine(Request(relUrl, delegate (string txt)
                 {
                     Action<string> processFunc = delegate (string msg)
                     {
                         // Parses with a string Data but reads only Message. Unlike Login, the
                         // callbacks receive no reply text.
                         JsonModel<string> model = JsonMapper.ToObject<JsonModel<string>>(msg);
                         
                         if (IsMessageOK(model.Message))
                         {
                             if (onSuccess != null)
                             {
                                 onSuccess();
                             }
                         }
                         else
                         {
                             if (onFail != null)
                             {
                                 onFail();
                             }
                         }
                     };
                     ResponseProcess process = new ResponseProcess(processFunc, onException, onDisconnect);
                     process.Process(txt);
                 },new String[] { key, account }));
    }


    //add furniture to cart
    public static void AddToShoppingCart( MonoBehaviour coroutineBehaviour , string credentialToken, string productID, string attributesID, Action onSuccess, Action<string> onFail)
    {
        // Does not use ResponseProcess. A transport error (null txt) calls onFail(null), and a
        // reply with IsError set calls onFail with the server's Message. Exceptions from parsing
        // or from the callbacks are not caught here.
        coroutineBehaviour.StartCoroutine(Request("Unity/Unity/AddToShoppingCart", delegate (string txt)
                 {
                     JsonModel<EmptyJsonModel> returnValue = null == txt ? null : JsonMapper.ToObject<JsonModel<EmptyJsonModel>>(txt);
                     if(null != returnValue)
                     {
                         if (!returnValue.IsError)
                         {
                             if (onSuccess != null)
                             {
                                 onSuccess();
                             }
                         }
                         else
                         {
                             if (onFail != null)
                             {
                                 onFail(returnValue.Message);
                             }
                         }
                     }
                     else if (onFail != null)
                     {
                         onFail(null);
                     }
                 }
                            , new string[]{
                    KEY_CREDENTIAL, credentialToken,
                    KEY_PRODUCT_ID, productID,
                    KEY_ATTRIBUTE_ID, attributesID
                }));
    }

    /* runtime paramater */

    // Unity/Unity/UnityFindProIsExistCart
    public static void UnityFindProIsExistCart( MonoBehaviour coroutineBehaviour , string credentialToken , string attributesID , Action<bool ,int> onFound )
    {
        // Posts the token and attribute ID. A Message equal to "exist" (any case) means the item
        // is already in the cart, and Data is passed on as the count. Nothing is called back when
        // the parse yields null.
        coroutineBehaviour.StartCoroutine(Request("Unity/Unity/UnityFindProIsExistCart", delegate (string txt)
                 {
                     JsonModel<int> returnValue = JsonMapper.ToObject<JsonModel<int>>(txt);
                     if(null != returnValue)
                     {
                         bool isFound = string.Equals(returnValue.Message, "exist", StringComparison.OrdinalIgnoreCase);  
                         int cartCount = returnValue.Data; 
                         if (null != onFound)
                         {
                             onFound( isFound , cartCount );
                         }
                     }
                 }
                            , new string[]{
                    KEY_CREDENTIAL, credentialToken,
                    KEY_ATTRIBUTE_ID, attributesID
                }));
    }


    public static void GetUnityRuntimeParam(MonoBehaviour coroutineBehaviour, string selectedScheme, string selectedHouse, string selectedSchemeArrangeStep, Action<string> onGetParam)
    {
        // onGetParam receives Data as a raw string and runs only when IsError is false. On an
        // error reply nothing is called back.
        coroutineBehaviour.StartCoroutine(Request("Unity/Wapbrowser/Unityruntimeparam", delegate(string txt)
        {
            JsonModel<String> returnValue = JsonMapper.ToObject<JsonModel<String>>(txt);

            if (!returnValue.IsError)
            {
                string schemeList = returnValue.Data;
                if (onGetParam != null)
                {
                    onGetParam(schemeList);
                }
            }
        }
        , new string[]{
            "sceneId", UserInfo.Inst.selectedScheme, 
            "apartmentId", UserInfo.Inst.selectedHouse, 
            "arrangeStep", UserInfo.Inst.selectedSchemeArrangeStep
        }));
    }


    /* Scheme List */

    public static void GetSchemeList(MonoBehaviour coroutineBehaviour, string keyWord, string pageSize, string pageIndex, Action<AppPageResult<UnityScheme>> onGetParam,bool goToSeePureDesign)
    {
        //Wapbrowser/GetSchemeData?keyword=“ySchemeName”&pageSize=0&pageIndex=0
        // 0...n

        string relUrl = null;

        // goToSeePureDesign only switches the endpoint. Both endpoints receive the same keyword
        // and paging fields and are parsed as the same paged result type.
        if(goToSeePureDesign)
        {
            relUrl = "Unity/Wapbrowser/GetPolyScheme";
        }
        else
        {
            relUrl = "Unity/Wapbrowser/Getschemedata";
        }
        coroutineBehaviour.StartCoroutine(Request(relUrl, delegate(string txt)
            {
                JsonModel<AppPageResult<UnityScheme>> returnValue = JsonMapper.ToObject<JsonModel<AppPageResult<UnityScheme>>>(txt);

                // On an error reply the callback is skipped entirely, so a caller waiting on it
                // gets no signal.
                if (!returnValue.IsError)
                {
                    AppPageResult<UnityScheme> schemeList = returnValue.Data;
                    if (onGetParam != null)
                    {
                        onGetParam(schemeList);
                    }
                }
            }
            ,new string[]{
                KEY_KEYWORD,keyWord,
                KEY_PAGESIZE,pageSize,
                KEY_PAGEINDEX,pageIndex
            }));
    }

    public static void GetUserSchemeList(MonoBehaviour coroutineBehaviour, string credentialToken, Action<List<UnityScheme>> onGetParam)
    {
        //Wapbrowser/GetSchemeData?keyword=“ySchemeName”&pageSize=0&pageIndex=0
        // 0...n
        
        coroutineBehaviour.StartCoroutine(Request("Unity/Wapbrowser/GetUserSchemeData", delegate(string txt)
            {
                // Data here is a plain list, not a paged result as in GetSchemeList.
                JsonModel<List<UnityScheme>> returnValue = JsonMapper.ToObject<JsonModel<List<UnityScheme>>>(txt);

                if (!returnValue.IsError)
                {
                    if (onGetParam != null)
                    {
                        onGetParam(returnValue.Data);
                    }
                }
            }
            ,new string[]{
                KEY_CREDENTIAL, credentialToken,
            }));
    }

    /* Shopping Cart List */

    public static void GetShoppingCartList(MonoBehaviour coroutineBehaviour,
                                           string credentialToken,
                                           string pageSize, string pageIndex,
                                           Action<UnityCart> onGetList)
    {
        // Pages through the cart with the same string-typed paging fields as GetSchemeList. The
        // callback receives the whole UnityCart, and only when IsError is false.
        coroutineBehaviour.StartCoroutine(Request("Unity/Unity/UnityShoppingCart", delegate(string txt)
        {
            JsonModel<UnityCart> returnValue = JsonMapper.ToObject<JsonModel<UnityCart>>(txt);

            if (!returnValue.IsError)
            {
                UnityCart unityCart = returnValue.Data;

                if (onGetList != null)
                {
                    onGetList(unityCart);
                }
            }
        }
            , new string[]{
                KEY_CREDENTIAL, credentialToken,
                KEY_PAGESIZE, pageSize,
                KEY_PAGEINDEX, pageIndex
            }));
    }

    public static void UpdateCartQuantity(MonoBehaviour coroutineBehaviour, string credentialToken, string cartID, string cartQuantity, Action<UnityCartReturnResult> onUpdateSuccess)
    {
        // Success is a Message equal to "success" (any case), not the IsError flag. Any other
        // message only logs an error, and the callback is not called.
        coroutineBehaviour.StartCoroutine(Request("Unity/Unity/UpdateCartQuantity", delegate(string txt)
        {
            JsonModel<UnityCartReturnResult> returnValue = JsonMapper.ToObject<JsonModel<UnityCartReturnResult>>(txt);     
            if(returnValue.Message.Equals(MSG_OK, StringComparison.OrdinalIgnoreCase))
            {
                UnityCartReturnResult unityCart = returnValue.Data;
                
                if (null != onUpdateSuccess)
                {
                    onUpdateSuccess(unityCart);
                }
            }
            else
            {
                Debug.LogError("Update Cart Quantity error");
            }
        }
            , new string[]{
                KEY_CREDENTIAL, UserInfo.Inst.credentialToken,
                KEY_CARTID, cartID,
                KEY_QUANTITY, cartQuantity
            }));
    }

    public static void DeleteShoppingCart(MonoBehaviour coroutineBehaviour, string credentialToken, string cartsIDs, Action<UnityCartReturnResult> onDeleteSuccess)
    {
        // Same success rule as UpdateCartQuantity. cartsIDs is posted as one string under
        // "cartIds".
        coroutineBehaviour.StartCoroutine(Request("Unity/Unity/DeleteShoppingCart", delegate(string txt)
        {
            // The try also catches a null Message, a failed parse and anything thrown by
            // onDeleteSuccess. Each is logged instead of escaping the coroutine callback.
            try
            {
                JsonModel<UnityCartReturnResult> returnValue = JsonMapper.ToObject<JsonModel<UnityCartReturnResult>>(txt);     
                if(returnValue.Message.Equals(MSG_OK, StringComparison.OrdinalIgnoreCase))
                {
                    UnityCartReturnResult unityCart = returnValue.Data;
                    
                    if (null != onDeleteSuccess)
                    {
                        onDeleteSuccess(unityCart);
                    }
                }
                else
                {
                    Debug.LogError("DeleteShoppingCart fail");
                }
            }
            catch(Exception e)
            {
                Debug.LogError("DeleteShoppingCart Exception: " + e.Message);
            }
        }
            , new string[]{
                KEY_CREDENTIAL, credentialToken,
                KEY_CARTIDS, cartsIDs
            }));
    }

    #region ResponseProcess

    /// <summary>
    /// Splits a reply into three outcomes for the account calls. Null text means the WWW request
    /// failed and calls onWWWError. Otherwise onProcess runs, and any exception it throws, from
    /// parsing or from the caller's own callbacks, is swallowed and reported through onException
    /// without details.
    /// </summary>
    public class ResponseProcess
    {
        public Action<string> onProcess;
        public Action onException;
        public Action onWWWError;

        public ResponseProcess(Action<string> onProcess, Action onException, Action onWWWError)
        {
            this.onProcess = onProcess;
            this.onException = onException;
            this.onWWWError = onWWWError;
        }

        //response is null : WWW error
        public void Process(string responseMsg)
        {
            if (responseMsg != null)
            {
                try
                {
                    if (onProcess != null)
                    {
                        onProcess(responseMsg);
                    }
                }
                catch (Exception)
                {
                    if (onException != null)
                    {
                        onException();
                    }
                }

            }
            else
            {
                if (onWWWError != null)
                {
                    onWWWError();
                }
            }
        }
    }
    #endregion
}
