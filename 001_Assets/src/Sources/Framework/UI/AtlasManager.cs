/*
 * Picks HD or UHD atlas variants from the screen size and loads or releases their textures as
 * screens change. Init loads the reference atlases from Resources and chooses the names for each
 * atlas. It then points each reference's replacement at the chosen atlas and unloads every
 * texture. Textures come back only through InitWhenSwitchScene, LoadUI or LoadUICampaign, which
 * read from BundleManager, except splash, which reads from Resources. DestroyWhenSwitchScene,
 * UnloadUI, UnloadUICampaign and UnloadAll release textures through UnloadTexture. The Instance
 * getter creates the component and runs Init once.
 */
using UnityEngine;

using DarkTonic.MasterAudio;
public class AtlasManager : MonoBehaviour
{
	public static AtlasManager _Instance;

	public Texture2D topMiddle;

	public Texture2D splashBackground;
	public Texture2D splashBackgroundTitle;
	public Texture2D splashLogo;

	/// <summary>
	/// Reference atlases loaded from fixed Resources prefabs. Init redirects them to the chosen
	/// resolution through replacement.
	/// </summary>
	UIAtlas atlasRef;
	UIAtlas fightAtlasRef;
	UIAtlas atlasBuildingRef;

	UIAtlas campaignAtlasRef;
	UIAtlas characterAtlasRef;
	UIAtlas splashAtlasRef;
	
	/// <summary>
	/// Atlases for the chosen resolution. The mainTexture of their spriteMaterial is what the load
	/// and unload methods fill and clear.
	/// </summary>
	UIAtlas fightAtlas;
	UIAtlas uiAtlas;
	UIAtlas buildingsAtlas;
	UIAtlas campaignAtlas;
	UIAtlas splashAtlas;
	UIAtlas characterAtlas;
	
	/// <summary>
	/// Loaded from one fixed path at both resolutions. Only the texture placed into it, named by
	/// campaignMapName, differs.
	/// </summary>
	Material campaignMapMaterial;

	/// <summary>
	/// Each name serves both as the Resources folder and prefab name and as the BundleManager
	/// texture key.
	/// </summary>
	string uiAtlasName;
	string fightAtlasName;
	string buildingAtlasName;
	string splashAtlasName;
	string campaignAtlasName;
	string campaignMapName;
	string characterAtlasName;

	public static AtlasManager Instance
	{
		get
		{
			if(_Instance == null)
			{
				_Instance = new GameObject("AtlasManager", typeof(AtlasManager)).GetComponent<AtlasManager>();
				_Instance.Init();
			}
			
			return _Instance;
		}
	}
	
	public void Init()
	{
		atlasRef = (Resources.Load( "Atlas/UIReference") as GameObject).GetComponent<UIAtlas>();
		fightAtlasRef = (Resources.Load( "Atlas/FightUIReference") as GameObject).GetComponent<UIAtlas>();
		atlasBuildingRef = (Resources.Load("Atlas/UIBuildingReference") as GameObject).GetComponent<UIAtlas>();
		campaignAtlasRef = (Resources.Load("Atlas/CampaignUIReference") as GameObject).GetComponent<UIAtlas>();
		characterAtlasRef = (Resources.Load("Atlas/UICharacterReference") as GameObject).GetComponent<UIAtlas>();
		splashAtlasRef = (Resources.Load("Atlas/SplashReference") as GameObject).GetComponent<UIAtlas>();
		// UHD is used when either dimension reaches 2048. A 2048x1536 screen gives UHD, and
		// 1920x1080 gives HD.
		if(Screen.width >= 2048 || Screen.height >= 2048)
		{
			Global.isUHD = true;
		}
		else
		{
			Global.isUHD = false;
		}
		if(!Global.isUHD)
		{
			uiAtlasName = "HD_UI";
			fightAtlasName = "Fight_HD_UI";
			buildingAtlasName = "HD_Buildings";
			// Splash uses the same name at both resolutions.
			splashAtlasName = "Splash_UHD";
			campaignAtlasName = "Campaign_UI_HD";
			campaignMapName = "CampaignMapHD";
			characterAtlasName = "HD_Characters";
			// The building and unit prefab paths in Global are set only here, so they hold these
			// values only once Init has run.
			Global.prefabBuilding = "Prefabs/TileObjects/Buildings/";
			Global.prefabUnit = "Prefabs/Units/";
			topMiddle = Resources.Load("Images/Misc/TopMiddle")as Texture2D;
		}
		else
		{
			uiAtlasName = "UHD_UI";
			fightAtlasName = "Fight_UHD_UI";
			buildingAtlasName = "UHD_Buildings";
			splashAtlasName = "Splash_UHD";
			campaignAtlasName = "Campaign_UI";
			campaignMapName = "atlas0";
			characterAtlasName = "UHD_Characters";
			Global.prefabBuilding = "Prefabs/TileObjects/BuildingsUHD/";
			Global.prefabUnit = "Prefabs/UnitsUHD/";
			topMiddle = Resources.Load("Images/Misc/TopMiddleUHD")as Texture2D;
		}
		
		// Path pattern "Atlas/<name>/<name>". With HD, fightAtlasName "Fight_HD_UI" gives
		// "Atlas/Fight_HD_UI/Fight_HD_UI".
		fightAtlas 	= (Resources.Load("Atlas/" + fightAtlasName + "/" + fightAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		uiAtlas 	= (Resources.Load("Atlas/" + uiAtlasName + "/" + uiAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		buildingsAtlas = (Resources.Load("Atlas/" + buildingAtlasName + "/" + buildingAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		characterAtlas = (Resources.Load("Atlas/" + characterAtlasName + "/" + characterAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		splashAtlas = (Resources.Load("Atlas/" + splashAtlasName + "/" + splashAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		campaignAtlas = (Resources.Load("Atlas/" + campaignAtlasName + "/" + campaignAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		campaignMapMaterial = Resources.Load("Atlas/SingleMap_Data/atlas0 material", typeof(Material)) as Material;
		
		// splashAtlasRef gets no replacement here, and splashAtlas is used directly.
		atlasRef.replacement 				= uiAtlas;
		fightAtlasRef.replacement 			= fightAtlas;
		atlasBuildingRef.replacement 		= buildingsAtlas;
		campaignAtlasRef.replacement 		= campaignAtlas;
		characterAtlasRef.replacement 		= characterAtlas;
		
		// Strips the textures right after setup, so none stays resident until a screen loads what
		// it needs.
		UnloadAll();
	}
	
	public UIAtlas GetAtlasRef()
	{
		return atlasRef;
	}
	
	public UIAtlas GetFightAtlasRef()
	{
		return fightAtlasRef;
	}
	
	/// <summary>
	/// Loads only the textures the target screen uses. GAME loads UI, buildings and characters, and
	/// VIEW_OTHER loads characters and UI. Leaving a screen is paired with DestroyWhenSwitchScene.
	/// </summary>
	public void InitWhenSwitchScene(Director.ScreenType type)
	{
		switch (type) {
			case Director.ScreenType.GAME:
				uiAtlas.spriteMaterial.mainTexture 			= BundleManager.Load(uiAtlasName, typeof(Texture2D)) as Texture2D;
				buildingsAtlas.spriteMaterial.mainTexture	= BundleManager.Load(buildingAtlasName, typeof(Texture2D)) as Texture2D;
				characterAtlas.spriteMaterial.mainTexture   = BundleManager.Load(characterAtlasName, typeof(Texture2D)) as Texture2D;
				
				break;
			case Director.ScreenType.FIGHT:
				fightAtlas.spriteMaterial.mainTexture = BundleManager.Load(fightAtlasName, typeof(Texture2D)) as Texture2D;
				break;
			case Director.ScreenType.VIEW_OTHER:
				characterAtlas.spriteMaterial.mainTexture   = BundleManager.Load(characterAtlasName, typeof(Texture2D)) as Texture2D;
				uiAtlas.spriteMaterial.mainTexture 			= BundleManager.Load(uiAtlasName, typeof(Texture2D)) as Texture2D;
				break;
			case Director.ScreenType.SPLASH:
				splashAtlas.spriteMaterial.mainTexture = Resources.Load("Atlas/" + splashAtlasName + "/" + splashAtlasName, typeof(Texture2D)) as Texture2D;
				splashLogo = Resources.Load("Images/Misc/DortefenLogo") as Texture2D;
				break;
		}
	}
	
	public void InitLoadingBackground()
	{
		splashBackground = Resources.Load("Images/SplashImages/Lanrerix_Splash_AR") as Texture2D;

		// The title texture is loaded only for English. Other languages leave
		// splashBackgroundTitle as it was.
		if(Localization.instance.currentLanguage == "English")
		{
			splashBackgroundTitle = Resources.Load("Images/SplashImages/Lanrerix_Splash_Title_ENG") as Texture2D;
		}
	}
	
	/// <summary>
	/// Releases the same set of textures that LoadUI fills.
	/// </summary>
	public void UnloadUI()
	{
		UnloadTexture(uiAtlas.spriteMaterial);
		UnloadTexture(buildingsAtlas.spriteMaterial);
		UnloadTexture(characterAtlas.spriteMaterial);
		
		UnloadTexture(campaignAtlas.spriteMaterial);
		UnloadTexture(campaignMapMaterial);
	}
	
	public void UnloadUIShop()
	{
	}
	
	public void LoadUIShop()
	{
	}
	
	public void UnloadUICampaign()
	{
		UnloadTexture(campaignAtlas.spriteMaterial);
		UnloadTexture(campaignMapMaterial);
	}
	
	public void LoadUICampaign()
	{
		campaignAtlas.spriteMaterial.mainTexture = BundleManager.Load(campaignAtlasName, typeof(Texture2D)) as Texture2D;
		campaignMapMaterial.mainTexture = BundleManager.Load(campaignMapName, typeof(Texture2D)) as Texture2D;
	}
	
	public void LoadUI()
	{
		uiAtlas.spriteMaterial.mainTexture 			= BundleManager.Load(uiAtlasName, typeof(Texture2D)) as Texture2D;
		characterAtlas.spriteMaterial.mainTexture   = BundleManager.Load(characterAtlasName, typeof(Texture2D)) as Texture2D;
		buildingsAtlas.spriteMaterial.mainTexture	= BundleManager.Load(buildingAtlasName, typeof(Texture2D)) as Texture2D;
		
		campaignAtlas.spriteMaterial.mainTexture = BundleManager.Load(campaignAtlasName, typeof(Texture2D)) as Texture2D;
		campaignMapMaterial.mainTexture = BundleManager.Load(campaignMapName, typeof(Texture2D)) as Texture2D;
	}
	
	public void UnloadSplashScreen()
	{
		Resources.UnloadAsset(splashBackground);
		Resources.UnloadAsset(splashBackgroundTitle);
		Resources.UnloadAsset(splashLogo);
	}
	
	/// <summary>
	/// SPLASH releases nothing here. Splash textures are freed through UnloadSplashScreen or
	/// UnloadAll.
	/// </summary>
	public void DestroyWhenSwitchScene(Director.ScreenType type)
	{
		switch (type) {
			case Director.ScreenType.GAME:
				UnloadTexture(uiAtlas.spriteMaterial);
				UnloadTexture(buildingsAtlas.spriteMaterial);
				UnloadTexture(campaignAtlas.spriteMaterial);
				UnloadTexture(campaignMapMaterial);
				UnloadTexture(characterAtlas.spriteMaterial);
				
				break;
			case Director.ScreenType.FIGHT:
				UnloadTexture(uiAtlas.spriteMaterial);
				UnloadTexture(fightAtlas.spriteMaterial);
				break;
			case Director.ScreenType.VIEW_OTHER:
				UnloadTexture(uiAtlas.spriteMaterial);
				break;
			case Director.ScreenType.SPLASH:
				break;
		}
	}
	
	/// <summary>
	/// A material with no texture is skipped, so a second unload does nothing. Clearing mainTexture
	/// drops the material's hold on the texture until it is loaded again.
	/// </summary>
	void UnloadTexture(Material mat)
	{
		if(mat.mainTexture != null)
		{
			Resources.UnloadAsset(mat.mainTexture);
			mat.mainTexture = null;
		}
	}
	
	/// <summary>
	/// The only unload path that also clears the fight atlas along with the splash textures.
	/// </summary>
	public void UnloadAll()
	{
		UnloadTexture(uiAtlas.spriteMaterial);
		UnloadTexture(characterAtlas.spriteMaterial);
		UnloadTexture(fightAtlas.spriteMaterial);
		UnloadTexture(buildingsAtlas.spriteMaterial);
		UnloadTexture(campaignAtlas.spriteMaterial);
		UnloadTexture(campaignMapMaterial);
		
		Resources.UnloadAsset(splashBackground);
		Resources.UnloadAsset(splashBackgroundTitle);
		Resources.UnloadAsset(splashLogo);
	}
}
