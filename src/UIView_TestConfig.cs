/*
 * Debug settings screen. On Show it fills the server list with fixed choices, restores and applies
 * the last saved server from player prefs, and syncs the four toggles with the runtime
 * preferences. Toggle changes are written straight into the preferences, and closing re-applies
 * whichever server is selected.
 */
using UnityEngine;
using Brateza.UI.Model;

public class UIView_TestConfig : UIView 
{
	[SerializeField]
	private UIToggle furnitureTextureToggle;
	[SerializeField]
	private UIToggle roomTextureToggle;
	[SerializeField]
	private UIToggle customConfigToggle;
	[SerializeField]
	private UIToggle realtimeCubeToggle;
	public UIPopupList popupListServerUrl;
	public Transform btnClose;

	public override void Show()
	{
		Debug.Log("just to enable this:" + Singleton<TestTip>.Instance.enabled);
		base.Show();

		string[] urls = new string[]
		{
			"http://www.weltedex.com/",
			"http://203.0.113.1/",
			"http://192.168.1.80:8200/",
			"http://192.168.1.81:80/",
			"http://192.168.1.83:8083/",
			"http://192.168.1.3:81/",
			"http://203.0.113.2/",
		};

		popupListServerUrl.Clear ();

		for (int i = 0; i < urls.Length; i++)
		{
			popupListServerUrl.AddItem (urls [i]);
		}
		// The first entry is the default; a non-empty saved value replaces it below.
		popupListServerUrl.value = urls [0];

		string lastSaveUrl = PlayerPrefs.GetString ("Test_SERVER_DEFAULT");
		if (!string.IsNullOrEmpty (lastSaveUrl))
		{
			popupListServerUrl.value = lastSaveUrl;
		}

		UpdateServerUrl ();

		furnitureTextureToggle.value = RunTimePreference.Instance.DisplayFurnitureTexture;
		roomTextureToggle.value = RunTimePreference.Instance.DisplayRoomTexture;
		realtimeCubeToggle.value = RunTimePreference.Instance.IsRealtimeCubemap;
		customConfigToggle.value = RunTimePreference.Instance.CustomConfig;
	}
	
	/// <summary>
	/// Saves the trimmed selection under the same key Show reads, then sets the shared server
	/// address only when it differs.
	/// </summary>
	void UpdateServerUrl()
	{
		string newUrl = popupListServerUrl.value.Trim ();
		PlayerPrefs.SetString ("Test_SERVER_DEFAULT", newUrl);

		if (!SimpleWebManager.SERVER_DEFAULT.Equals(newUrl))
		{
			SimpleWebManager.SERVER_DEFAULT = newUrl;
		}
	}

	/// <summary>
	/// Shared handler for the four toggles: UIToggle.current tells which one fired, and its value,
	/// not the parameter, is stored.
	/// </summary>
	public void ValueChanged(bool value)
	{
		UIToggle t = UIToggle.current;
		if (null != t)
		{
			if (t == furnitureTextureToggle)
			{
				RunTimePreference.Instance.DisplayFurnitureTexture = t.value;
			}
			else if (t == roomTextureToggle)
			{
				RunTimePreference.Instance.DisplayRoomTexture = t.value;
			}
			else if (t == realtimeCubeToggle)
			{
				RunTimePreference.Instance.IsRealtimeCubemap = t.value;
			}
			else if (t == customConfigToggle)
			{
				RunTimePreference.Instance.CustomConfig = t.value;
			}
		}
	}

	public void OnClick()
	{
		Transform t = EventHelper.GetClickButton();
		if (null == t)
			return;

		if (t == btnClose)
		{
			UpdateServerUrl();
			Close();
		}
	}
}
