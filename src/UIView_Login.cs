/*
 * Handles login: reads account and password, restores or clears the saved ones in PlayerPrefs, and
 * sends the login request. On success it stores the returned key in UserInfo and opens the house
 * view. Rejection replies become per-field error tips that animate in and retract after a delay
 * unless a newer error batch arrives. isLogining blocks repeated submits and registration while a
 * request is pending, and a double Escape press quits the app.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Brateza.UI.Core;
using Brateza.Web;
using Brateza.Melmelio.Model;
using AppModels;
using LitJson;
using Brateza.Extension;
using Brateza.Extension.Unity;

public class UIView_Login : Brateza.UI.Model.UIView
{
    // 可见
    [SerializeField]
    UILabel lblServer;

    public UIInput accountInput;
    public Transform btnAccountEmpty;

    public UIInput passwdInput;
    public Transform btnPwdEmpty;

    public Transform btnLogin;
    public UILabel lblLogin;
    public Transform btnGoToRegister;
    public Transform btnGoToQRScanner;  // 手机相机扫描到PC上显示的图像，从而实现自动登录

    public GameObject errorTipAccount;
    public UILabel lblErrorAccount;
    public GameObject errorTipPwd;
    public UILabel lblErrorPwd;

    int errorTick = 0;  // 用于做请求String是否出错的临界值
    bool isLogining = false;
    bool useLastGoodPwd = false;

    public override void Show()
    {
        base.Show();

        // Only the first show restores saved credentials; later shows wipe the password field and
        // the stored password. useLastGoodPwd marks that the field holds a restored password.
        if (++showLoginCount < 2)
        {
            RestoreSetting();
            useLastGoodPwd = passwdInput.value != string.Empty;
        }
        else
        {
            useLastGoodPwd = false;
            passwdInput.value = string.Empty;
            ClearPwdSetting();
        }
         // 默认为服务器
        lblServer.text = SimpleWebManager.SERVER_DEFAULT;
    }

    void OnGUI()
    {
        // Debug button in the top-left corner that opens the config view.
        if (GUI.Button(new Rect(0, 0, 100, 30), "Config"))
        {
            UIViewManager.Instance.GoTo<UIView_TestConfig>(destroyOldView: false);
        }
    }

    int showLoginCount = 0;
    float lastEscHitTimeStamp = 0;
    float quitThreshold = 1f;
    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Two Escape releases less than quitThreshold (1 second) apart quit the app.
            if ((Time.realtimeSinceStartup - lastEscHitTimeStamp) < quitThreshold)
            {
                Application.Quit();
            }
            lastEscHitTimeStamp = Time.realtimeSinceStartup;
        }
    }

    public void OnClick()
    {
        Transform t = EventHelper.GetClickButton();
        if (null == t)
        {
            return;
        }

        if (t == btnLogin)
        {
            Login();
        }
        else if (t == btnAccountEmpty)
        {
            accountInput.value = string.Empty;
        }
        else if (t == btnPwdEmpty)
        {
            passwdInput.value = string.Empty;
        }
        else if (t == btnGoToRegister)
        {
            if (!isLogining)
            {
                UIViewManager.Instance.GoTo<UIView_Register>(destroyOldView: false);
            }
        }
        else if (t == btnGoToQRScanner)
        {
            UIViewManager.Instance.GoTo<UIView_QRScanner>(destroyOldView: false);
        }
    }

    void SetLoginState(bool isLoginingFlag)
    {
        isLogining = isLoginingFlag;
        if (isLoginingFlag)
        {
            errorTipAccount.SetActive(false);
            errorTipPwd.SetActive(false);
        }

        Tool_Misc_Static.EnableButton(btnLogin, !isLoginingFlag);
        lblLogin.text = !isLoginingFlag ? "立即登录" : "  登录中";
    }

    void Login()
    {
        // The network check runs before the isLogining guard, so an offline tap shows the tip even
        // while a request is pending.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            EnableErrorTip(errorTipAccount);
            lblErrorAccount.text = "网络无连接";
            return;
        }

        // 默认为服务器
        lblServer.text = SimpleWebManager.SERVER_DEFAULT;
        if (isLogining)
        {
            return;
        }

        SetLoginState(true);
        // The stored password is cleared before sending and written back only by SaveSetting on
        // success. A failed or interrupted login therefore leaves no saved password.
        ClearPwdSetting();

        string account = accountInput.value;
        string pwd = passwdInput.value;
        // Four callbacks: success, rejection with a JSON error list, a server reply that cannot be
        // used, and connection failure. Each one resets the logining state.
        SimpleWebManager.Login(this, account, pwd, (loginMsg) =>
        {
            SetLoginState(false);
            SaveSetting();

            JsonModel<UnityLoginModel> loginRes = JsonMapper.ToObject<JsonModel<UnityLoginModel>>(loginMsg);
            UnityLoginModel loginModel = loginRes.Data;
            UserInfo.Inst.credentialToken = loginModel.key;
            UIViewManager.Instance.GoTo<UIView_House>(destroyOldView: false);
        },
        (failMsg) =>
        {
            SetLoginState(false);
            ClearPwdSetting();

            JsonModel<string> json = JsonMapper.ToObject<JsonModel<string>>(failMsg);
            AnalyseError(json.Data);
        },
        () =>
        {
            SetLoginState(false);
            UIViewManager.Instance.GoTo<UIView_Tip>("连上服务器，但服务器反馈的登录信息出错", destroyOldView: false);
        },
        () =>
        {
            SetLoginState(false);
            ClearPwdSetting();

            UIViewManager.Instance.GoTo<UIView_Tip>("连接服务器失败", destroyOldView: false);
        });
    }

    void AnalyseError(string errorData)
    {
        List<KeyMsg> jsonList = JsonMapper.ToObject<List<KeyMsg>>(errorData);
        if (null != jsonList)
        {
            // Each error batch bumps errorTick, which cancels the auto-hide of tips shown by
            // earlier batches.
            ++errorTick;

            foreach (KeyMsg keyMsg in jsonList)
            {
                string key = keyMsg.key.Trim();
                string msg = keyMsg.msg.Trim();
                // The key picks which field's tip shows the message; unknown keys are logged and
                // shown under the account field.
                if (string.Equals(key, "mynamelogin"))
                {
                    EnableErrorTip(errorTipAccount);
                    lblErrorAccount.text = msg;
                }
                else if (string.Equals(key, "passwordlogin"))
                {
                    EnableErrorTip(errorTipPwd);
                    lblErrorPwd.text = msg;
                }
                else
                {
                    Debug.LogError(string.Format("Login: {0}, {1}", key, msg));
                    EnableErrorTip(errorTipAccount);
                    lblErrorAccount.text = msg;
                }
            }
        }
    }

    public void OnClickErrorTip()
    {
        Transform t = EventHelper.GetClickButton();
        if (null == t)
        {
            return;
        }

        // The clicked tip must carry a UITweener, and playing it backwards hides the tip.
        UITweener tweener = t.GetComponent<UITweener>();
        tweener.PlayReverse();
    }

    void EnableErrorTip(GameObject tipGo)
    {
        tipGo.SetActive(true);

        UITweener tweener = tipGo.GetComponent<UITweener>();
        tweener.PlayForward();

        // The delayed action retracts the tip only if it is still active and no newer error batch
        // has arrived. The no-network tip does not bump errorTick.
        int curTick = errorTick;
        Tool_Misc.BeginCoroutine(() =>
        {
            if (tipGo != null && tipGo.activeSelf && curTick == errorTick)
            {
                tweener.PlayReverse();
            }
        }, 3);
    }

    public bool PwdHideState
    {
        get
        {
            return passwdInput.inputType == UIInput.InputType.Password;
        }
        // Revealing the password clears a restored saved password instead of showing it, and does
        // so once; typed passwords stay.
        set
        {
            passwdInput.inputType = value ? UIInput.InputType.Password : UIInput.InputType.Standard;
            if (passwdInput.inputType == UIInput.InputType.Standard
                && useLastGoodPwd)
            {
                passwdInput.value = string.Empty;                
                useLastGoodPwd = false;
            }
            passwdInput.UpdateLabel();
        }
    }

    /// <summary>
    /// Credentials are stored in PlayerPrefs under fixed keys that RestoreSetting reads back.
    /// </summary>
    void ClearPwdSetting()
    {
        PlayerPrefs.SetString("PlayerPrefs_LoginPwd", string.Empty);
    }

    void SaveSetting()
    {
        PlayerPrefs.SetString("PlayerPrefs_LoginAccount", accountInput.value);
        PlayerPrefs.SetString("PlayerPrefs_LoginPwd", passwdInput.value);
    }

    void RestoreSetting()
    {
        accountInput.value = PlayerPrefs.GetString("PlayerPrefs_LoginAccount");
        passwdInput.value = PlayerPrefs.GetString("PlayerPrefs_LoginPwd");
    }
}
