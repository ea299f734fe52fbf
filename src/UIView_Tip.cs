/*
 * Shows the view data in a label when it is a string, otherwise an empty label, and closes on the
 * back button.
 */
using UnityEngine;
using Brateza.UI.Model;

public class UIView_Tip : UIView 
{
	public Transform btnGoBack;
	public UILabel lblTip;

	public override void Show()
	{
		base.Show();
		string tipSource = data as string;
		lblTip.text = (tipSource == null) ? string.Empty : tipSource;
	}

	public void OnClick()
	{
		Transform t = EventHelper.GetClickButton();
		if (null == t)
			return;
		
		if (t == btnGoBack)
		{
			Close ();
		}
	}
}
