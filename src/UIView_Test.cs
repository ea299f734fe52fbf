/*
 * Test screen that runs the checkout save request for an inspector-editable list of cart ids and,
 * if a verify code comes back, opens the confirmation page in the web view.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Brateza.UI.Model;
using System;
using Brateza.Melmelio.Model;
using LitJson;
using Brateza.UI.Core;

public class UIView_Test : UIView 
{
	public Transform btnGoBack;
	public Transform btnTest;
	public UILabel lblTest;

	public string cartIds = "559396b231b6cd2d7c8a8684,559396ae31b6cd2d7c8a83fc,559396a931b6cd2d7c8a820b,55923241b5ad1d139857fbcb";

	public void OnClick()
	{
		Transform t = EventHelper.GetClickButton();
		if (null == t)
			return;

		if (t == btnGoBack)
		{
			Close();
		}
		else if (t == btnTest)
		{
			StartCoroutine(Test()); 
		}
	}

	private IEnumerator Test()
	{
		bool isASPSupport = false;
		// The test button stays hidden while the request runs and is shown again once it finishes.
		btnTest.gameObject.SetActive(false);
		string verifyCode = string.Empty;

		// The callback records success and keeps the verify code only when the reply parses
		// without an error flag; a parse exception leaves isASPSupport false.
		yield return StartCoroutine(SimpleWebManager.Request("Unity/Unity/SaveUnityRequest", (txt)=>{
			try
			{
				JsonModel<string> saveResult = JsonMapper.ToObject<JsonModel<string>>(txt);
				if (!saveResult.IsError)
				{
					isASPSupport = true;
					verifyCode = saveResult.Data;
				}
			}
			catch (Exception)
			{
				isASPSupport = false;
				Debug.LogError("don't sopport");
			}
		}, SimpleWebManager.KEY_CREDENTIAL, UserInfo.Inst.credentialToken, "cart_id", cartIds));
		btnTest.gameObject.SetActive(true);

		if (isASPSupport)
		{
			string relUrl = string.Format("Unity/Unity/UnityConfirmedOrder?key={0}&verifycode={1}", UserInfo.Inst.credentialToken, verifyCode);
			string url = SimpleWebManager.GetAbsUrl(relUrl);
			
			UIViewManager.Instance.GoTo<UIView_UniWebView>(url);
		}
	}
}
