/*
 * Compile-time string keys and a default ScreenOrientation value. Because they are const, their
 * values are built into each using site, so changing one needs that code rebuilt.
 */
using UnityEngine;

public class AppConstant {
	public const string PlayerPrefs_LoginAccount = "PlayerPrefs_LoginAccount";
	public const string PlayerPrefs_LoginPwd = "PlayerPrefs_LoginPwd";
	public const string PlayerPrefs_RegisterAccount = "PlayerPrefs_RegisterAccount";

	public const string UnityTutorial_NewComer = "Unity_Tutorial_NewComer";
	public const string App_NewComer = "App_NewComer";

    public const string Test_ServerDefault = "Test_SERVER_DEFAULT";

    public const ScreenOrientation DEFAULT_ORIENTATION = ScreenOrientation.LandscapeLeft;
}
