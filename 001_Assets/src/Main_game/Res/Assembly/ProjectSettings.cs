// The build's settings: a production build with the developers' cheats turned off.
public class ProjectSettings
{
	private static ProjectSettings instance;

	public static ProjectSettings Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ProjectSettings();
			}
			return instance;
		}
	}

	public bool enableCheating = false;
	public bool isProduction = true;
}
