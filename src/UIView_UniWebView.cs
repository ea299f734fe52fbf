/*
 * Hosts an embedded web view, such as the order confirmation page. Load recreates the web view
 * with the URL from the view data without loading it, and Start then loads and shows it. Show and
 * Hide toggle the web view and its custom URL scheme, and CleanUp destroys it. Messages arriving
 * through the custom scheme are forwarded to the experience component, with the cache cleared
 * first when asked.
 */
using System;
using Brateza.UI.Model;
using UnityEngine;
using Brateza.Melmelio.Model;

public class UIView_UniWebView : UIView 
{
	/// <summary>
	/// URL scheme the page uses to send messages back, which arrive in OnReceivedMessage.
	/// </summary>
	public const string CUSTOM_URL_SCHEME = "intedesign";
	
	[SerializeField]
	private Transform btnGoBack;
	[SerializeField]
	private UIInput addressInput;
	[SerializeField]
	private UIButton buttonGO;
	UniWebView _webView;
	
	public override bool IsHUD 
	{
		get
		{
			return false;
		}
	}
	
	[SerializeField]
	bool hasFramed = true;
	public override bool CloseOnEsc
	{
		get 
		{
			return base.CloseOnEsc && hasFramed;
		}
		set
		{
			base.CloseOnEsc = value;
		}
	}

	public bool HasFramed
	{
		get
		{
			return this.hasFramed;
		}
		set
		{
			this.hasFramed = value;
			this.btnGoBack.gameObject.SetActive(!hasFramed);
		}
	}

	public void Goto(string url)
	{
		_webView.url = url;
		_webView.Load();
		_webView.Show();
	}
	
	public override void Show()
	{
		Screen.orientation = ScreenOrientation.Portrait;
		base.Show ();
		if (null == _webView)
			return;

		_webView.enabled = true;
		_webView.Show();
		_webView.AddUrlScheme(CUSTOM_URL_SCHEME);
	}

	/// <summary>
	/// Loads the URL stored by ShowWebView; because loadOnStart is off, nothing loads before this
	/// call.
	/// </summary>
	void Start()
	{
		Goto (_webView.url);
	}

	public override void Load()
	{
		base.Load();
		this.ShowWebView(data as string);
	}
	
	protected override void CleanUp () 
	{
		base.CleanUp ();
		DestroyWebView(_webView);
	}
	
	public override void Hide()
	{
		base.Hide();
		if (null == _webView)
			return;
		_webView.Hide();
		_webView.RemoveUrlScheme(CUSTOM_URL_SCHEME);
		_webView.enabled = false;
	}

	public void OnClick()
	{
		Transform t = EventHelper.GetClickButton();
		if (null == t)
			return;
		
		if (t == btnGoBack)
		{
			Close();
		}
		else if (buttonGO.transform == t && null != _webView)
		{
			_webView.Load(this.addressInput.text);
		}
	}
	
	private void DestroyWebView(UniWebView view)
	{
		if (view != null)
		{
			view.Hide();

			Destroy(view.gameObject);
		}
	}
	
	private void ShowWebView(string url)
	{
		// Any previous web view is hidden and destroyed first, so only one exists under this view.
		DestroyWebView(_webView);

		GameObject go = new GameObject("webGo");
		go.transform.parent = this.transform;
		_webView = go.AddComponent<UniWebView>();
		_webView.zoomEnable = true;

		//touch
		this._webView.OnReceivedMessage += OnReceivedMessage;
		
		//load complete
		this._webView.OnLoadComplete += OnLoadComplete;
		
		//should close
		this._webView.OnWebViewShouldClose += OnWebViewShouldClose;

		//javascript finished
		this._webView.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;
		
		this._webView.InsetsForScreenOreitation += this.InsetsForScreenOreitation;

		this._webView.loadOnStart = false;
		// Loading and showing are left to Goto, and the device back button does not act on the
		// page.
		this._webView.autoShowWhenLoadComplete = false;
		this._webView.backButtonEnable = false;
		
		_webView.AddUrlScheme(CUSTOM_URL_SCHEME);
		
		// User agent fields, separated by semicolons: platform, device model, device type, device
		// id and OS, with the platform fixed to android.
		string format = "BratezaBrowser;{0};{1};{2};{3};{4}";
		string OSName = string.Empty;
		OSName += "android";
		
		UniWebView.SetUserAgent(string.Format(format, OSName, SystemInfo.deviceModel, SystemInfo.deviceType, SystemInfo.deviceUniqueIdentifier, SystemInfo.operatingSystem));

		_webView.url = url;
	}
	
	private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
	{
		if (success)
		{
		}
	}
	
	private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) 
	{
		// A message containing clearcache empties the web view cache before the message is
		// forwarded.
		if(message.rawMessage != null && message.rawMessage.Contains("clearcache")&&null != _webView)
		{ 
			_webView.CleanCache();
		}
		SimpleExperience.staticMe.OnReceiveCustomURL(message.rawMessage);
	}
	
	private void ShowAlertInWebview(float time, bool first) 
	{
		if (first)
		{
			_webView.EvaluatingJavaScript("sample("+time+")");		
		}
	}
	
	private void OnEvalJavaScriptFinished(UniWebView webView, string result) 
	{
		Debug.Log("js result: " + result);
	}
	
	/// <summary>
	/// Returning true lets the plugin close its own web view; the field is cleared first so later
	/// Hide and CleanUp calls skip it.
	/// </summary>
	private bool OnWebViewShouldClose(UniWebView webView) 
	{
		if (webView == _webView) 
		{
			_webView = null;
			return true;
		}
		
		return false;
	}

	UniWebViewEdgeInsets InsetsForScreenOreitation(UniWebView webView, UniWebViewOrientation orientation)
	{
		// Top inset of 50 when framed, and none otherwise.
		return new UniWebViewEdgeInsets(HasFramed ? 50 : 0, 0, 0, 0);
	}
}
