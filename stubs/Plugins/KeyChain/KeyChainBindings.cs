// Stand-in for the iOS keychain plugin: this device is not jailbroken.
public static class KeyChainBindings
{
	public static bool IsDeviceJailbroken()
	{
		return false;
	}
}
