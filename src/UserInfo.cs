/// <summary>
/// Holds the login token and the current house and scheme selections in a lazily created shared
/// instance; each constructor call replaces that instance.
/// </summary>
public class UserInfo
{
	private static UserInfo _Instance = null;
	
	public string credentialToken = string.Empty;

	public string selectedHouse = string.Empty;
	public string selectedScheme = string.Empty;
	public string selectedSchemeArrangeStep = string.Empty;
	
	public UserInfo()
	{
		_Instance = this;
	}
	
	public static UserInfo Inst
	{
		get
		{
			if (_Instance == null)
			{
				_Instance = new UserInfo();
			}
			return _Instance;
		}
	}
}
