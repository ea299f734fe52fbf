/*
 * Registration screen: the account field is restored from PlayerPrefs on Show and saved on Hide.
 * Register trims the three inputs and sends them through SimpleWebManager, with isRegistering
 * blocking repeat requests, the return to login and code sending until a callback clears it.
 * SendVerification hides its button until the server answers and, on success, starts a 60-second
 * countdown that OnUpdate ticks down. Server field errors are parsed into per-field tips that
 * slide in and retreat after 3 seconds unless a newer error batch arrived.
 */
using AppModels;
using Brateza.Extension.Unity;
using Brateza.UI.Core;
using Brateza.UI.Model;
using Brateza.Web;
using Brateza.Melmelio.Model;
using LitJson;
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIView_Register : UIView {

    public UIInput accountInput;
    public Transform btnAccountEmpty;

    public UIInput passwdInput;
    public Transform btnPwdEmpty;

    public Transform btnRegister;
    public UILabel lblRegister;

    public Transform btnGoToLogin;

    public UIInput verificationInput;
    public Transform btnSendVerification;
    public UILabel lblVerificationTip;
    /// <summary>
    /// Seconds left before another code may be sent; 0 or less means no countdown is running.
    /// </summary>
    private float timeForNextSend = 0;

    public GameObject goErrorTipAccount;
    public UILabel lblErrorTipAccount;
    public GameObject goErrorTipPwd;
    public UILabel lblErrorTipPwd;
    public GameObject goErrorTipVerification;
    public UILabel lblErrorTipVerification;

    /// <summary>
    /// Counts parsed error batches; EnableErrorTip compares it to skip a delayed hide when a newer
    /// batch has arrived.
    /// </summary>
    private int errorTick = 0;

    private bool isRegistering = false;
    
    public override void Show()
    {
        base.Show();
        RestoreSetting();
    }

    public override void Hide()
    {
        SaveSetting();
        base.Hide();
    }

    public void OnClick()
    {
        Transform button = EventHelper.GetClickButton();
        if (null == button)
        {
            return;
        }

        if (button == btnAccountEmpty)
        {
            accountInput.value = string.Empty;
        }
        else if (button == btnPwdEmpty)
        {
            passwdInput.value = string.Empty;
        }
        else if (button == btnRegister)
        {            
            Register();
        }
        else if (button == btnGoToLogin)
        {
            if (!isRegistering)
                Close();
        }
        else if (button == btnSendVerification)
        {
            if (!isRegistering)
                SendVerification();
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();        

        // Counts down by frame time; below 0.01 the countdown label gives way to the send button,
        // otherwise the label shows the whole seconds left.
        if (timeForNextSend > 0)
        {
            timeForNextSend -= Time.deltaTime;                     
            if (timeForNextSend < 0.01f)
            {
                lblVerificationTip.gameObject.SetActive(false);
                btnSendVerification.gameObject.SetActive(true);                              
            }
            else
            {
                UpdateVerificationTip();
            }
        } 
    }

    void SetRegisterState(bool isRegisteringFlag)
    {
        isRegistering = isRegisteringFlag;
        Tool_Misc_Static.EnableButton(btnRegister, !isRegisteringFlag);
        lblRegister.text = !isRegisteringFlag ? "立即注册" :"  注册中";
    }

    void Register()
    {
		// Blocks a second request while one is pending; every callback below resets the state.
		if (isRegistering)
			return;
		
        SetRegisterState(true);
        
        string account = accountInput.value.Trim();
        string passwd = passwdInput.value.Trim();
        string verification = verificationInput.value.Trim();

        SimpleWebManager.Register(
            coroutineBehaviour: this
            , account: account
            , psw: passwd
            , verification: verification
            , onSuccess: txt => 
                {
                    SetRegisterState(false);
                    Debug.Log("success");
                    // Overwrites the label text that SetRegisterState(false) just set.
                    lblRegister.text = "注册成功";
                }            
            , onFail: txt =>
                {
                    SetRegisterState(false);
                    Debug.Log("error");
                    // Failure text is parsed as JsonModel<string>, whose Data holds the JSON error
                    // list for AnalyseRegisterError.
                    var jsonModel = JsonMapper.ToObject<JsonModel<string>>(txt);
                    AnalyseRegisterError(jsonModel.Data);
                }
            , onException: () => 
                {
                    SetRegisterState(false);
                    UIViewManager.Instance.GoTo<UIView_Tip>("连上服务器，但服务器反馈的注册信息出错", destroyOldView: false);
                }
            , onDisconnect: () =>
                {
                    SetRegisterState(false);
                    UIViewManager.Instance.GoTo<UIView_Tip>("连接服务器失败", destroyOldView: false);
                });
    }

    private void UpdateVerificationTip()
    {        
        // Floors the remaining time, so 59.7 seconds shows 59.
        int showSecond = Mathf.FloorToInt(timeForNextSend);
        lblVerificationTip.text = string.Format("重新发送（{0}）", showSecond);
    }
      
    void SendVerification()
    {        
        string phoneOrEmail = accountInput.value.Trim();
        if (phoneOrEmail.Length < 1)
        {
            lblErrorTipAccount.text = "请填号码";
            EnableErrorTip(goErrorTipAccount);
            return;
        }

        // Treated as an email when "@" appears after the first character; at index 0 or absent, it
        // is sent as a phone number.
        bool isEmail = phoneOrEmail.IndexOf("@", 0) > 0;
        var goSend = btnSendVerification.gameObject;
        goSend.SetActive(false);

        SimpleWebManager.SendVerification(this, phoneOrEmail, isEmail,
            onSuccess: () =>
            {
                Debug.Log("success");
                timeForNextSend = 60;
                lblVerificationTip.gameObject.SetActive(true);
                UpdateVerificationTip();
            }, onFail: () =>
            {
                Debug.Log("error");
                goSend.SetActive(true);                
                lblErrorTipVerification.text = "发送验证码失败";
                EnableErrorTip(goErrorTipVerification);
            }, onException: () =>
            {
                goSend.SetActive(true);
                UIViewManager.Instance.GoTo<UIView_Tip>("连上服务器，但服务器反馈的信息出错", destroyOldView: false);
            }, onDisconnect: () =>
         {
             goSend.SetActive(true);
             UIViewManager.Instance.GoTo<UIView_Tip>("连接服务器失败", destroyOldView: false);
         });
    }

    /// <summary>
    /// Maps each key to a field tip: myname to account, password to password, identifycode to
    /// verification, and any other key to the account tip plus an error log entry. errorTick rises
    /// once per parsed list, before its tips are shown.
    /// </summary>
    private void AnalyseRegisterError(string errorData)
    {
        //{"key": "mobilemsg","msg": "验证码错误"},{"key": "myname","msg": "输入的会员名称已被使用"}

        var errorList = JsonMapper.ToObject<List<KeyMsg>>(errorData);
        if (errorList != null)
        {
            errorTick++;
            foreach (var item in errorList)
            {
                string key = item.key.Trim();
                string showMsg = item.msg.Trim();

                if (string.Equals(key, "myname"))
                {
                    lblErrorTipAccount.text = showMsg;
                    EnableErrorTip(goErrorTipAccount);
                }
                else if (string.Equals(key, "password"))
                {
                    lblErrorTipPwd.text = showMsg;
                    EnableErrorTip(goErrorTipPwd);
                }
                else if (string.Equals(key, "identifycode"))
                {
                    lblErrorTipVerification.text = showMsg;
                    EnableErrorTip(goErrorTipVerification);
                }
                else
                {
                    Debug.LogError(string.Format("Login: {0}, {1}", key, showMsg));
                    EnableErrorTip(goErrorTipAccount);
                    lblErrorTipAccount.text = showMsg;
                }
         
            }
        }
    }

    public void OnClickErrorTip()
    {
        Transform button = EventHelper.GetClickButton();
        if (null == button)
        {
            return;
        }

        // The clicked tip plays its tween backwards to dismiss.
        var tween = button.GetComponent<UITweener>();
        tween.PlayReverse();
    }

    /// <summary>
    /// Shows the tip and, after 3 seconds, reverses its tween only if the tip still exists, is
    /// active and errorTick is unchanged, so a timer from an older batch cannot hide tips from a
    /// newer one.
    /// </summary>
    private void EnableErrorTip(GameObject tipGo)
    {
        tipGo.SetActive(true);
        var tweener = tipGo.GetComponent<UITweener>();
        tweener.PlayForward();

        int curTick = errorTick;
        Tool_Misc.BeginCoroutine(()=>
            {
                if (tipGo != null && tipGo.activeSelf)
                {
                    if (curTick == errorTick)
                    {
                        tweener.PlayReverse();
                    }
                }
            },3);        
    }


    /// <summary>
    /// Toggles masking by switching the input type; UpdateLabel redraws the current text in the new
    /// form.
    /// </summary>
    public bool PwdHideState
    {
        get
        {
            return passwdInput.inputType == UIInput.InputType.Password;
        }
        set
        {
            passwdInput.inputType = value ? UIInput.InputType.Password : UIInput.InputType.Standard;
            passwdInput.UpdateLabel();
        }
    }

    void SaveSetting()
    {
        PlayerPrefs.SetString("PlayerPrefs_RegisterAccount", accountInput.value);
    }

    void RestoreSetting()
    {
        // With no saved key, GetString returns an empty string and the field starts blank.
        accountInput.value = PlayerPrefs.GetString("PlayerPrefs_RegisterAccount");
    }
    
}
