// The kinds of the SAVE request (its saveType), numbered as ServerCommand.SaveType numbers them.
public enum SaveType
{
	ALL = ServerCommand.SaveType.ALL,
	CAMPAIGN = ServerCommand.SaveType.CAMPAIGN,
	DEVICE_ID = ServerCommand.SaveType.DEVICE,
	FACEBOOK_ID = ServerCommand.SaveType.FACEBOOK,
	FIGHT = ServerCommand.SaveType.FIGHT,
	DEVICE_INFO = ServerCommand.SaveType.DEVICE_INFO_AND_CURRENCY,
	ACTION = ServerCommand.SaveType.CHANGES_ONLY,
	LAYOUTS = ServerCommand.SaveType.SAVE_LAYOUTS,
}
