/*
 * Static game-wide state: screen and camera scaling figures, prefab path prefixes, tuning values,
 * and UI, session and service flags. SetScreenResolution derives the camera scaling from the
 * screen shape. Reset clears the session flags but not the ones for services already started.
 */
using UnityEngine;
using System;

public class Global {

	public static float screenWidth;
	public static float screenHeight;
	public static bool isTablet;

	public static float OLD_CAMERA_SIZE = 0;
	public static float CURRENT_CAMERA_SIZE = 0;
	public static float STANDARD_RATIO_PORTRAIT = 1.5f; // width over height ( 3:2 )
	public static float STANDARD_RATIO_LANDSCAPE = (2.0f/3.0f); //w:h
	public static float screenRatio = 0;

	public static float STANDARD_WIDTH = 480;
	public static float STANDARD_HEIGHT = 320;

	public static float ratioX = 0;
	public static float ratioY = 0;
	public static float ratioCamera = 0;

	/// <summary>
	/// Static initializers run when Global is first touched. The screen size and project settings
	/// are read once at that point and not refreshed.
	/// </summary>
	public static int cameraScreenWidth = Screen.width;
	public static int cameraScreenHeight = Screen.height;

	public static bool isCheat = ProjectSettings.Instance.enableCheating;
	public static bool isProd = ProjectSettings.Instance.isProduction;

	public static string prefabBuilding = "Prefabs/TileObjects/Buildings/";
	public static string prefabUnit = "Prefabs/Units/";
	public static string prefabPath = "Prefabs/";
	public static string prefabScrollerRowPath = "Prefabs/ScrollerRow/";
	public static string prefabButtonPath = "Prefabs/Button/";
	public static string prefabMiscPath = "Prefabs/Misc/";
    public static string prefabRoomPath = "Prefabs/Room/";
	public static string commonPrefabPath = "Prefabs/Screens/Common/";
	public static string uiPrefabPath = "Prefabs/Screens/UI/";
	public static string fbxTexture = "Images16Bits/FbxTextures/";
	public static string childName = "Child";

	public static bool isOnMainMenu = false;
	public static bool isInappBillingAvailable = false;
	public static bool isPurchasing = false;
	public static bool isZooming = false;
	public static bool isDraggingCamera = false;
	public static bool gameCameraShouldUpdate = true;
	public static bool isViewingOther = false;
	public static bool shouldUpdateTouch = true;
	public static bool openingShopOrCampaign = false;
    public static bool openingPopup = false;
	public static bool isAnimatingPopup = false;
    public static bool isClosingPopup = false;
    public static bool sourceFileChanged = false;
    public static int frameId = 0;
    public static bool isScreenLoaded = false;
    public static bool isUHD = false;
    public static bool isOnGameScreen = false;
    public static bool isOnFightScreen = false;
    public static bool shouldPlayComic = false;
    public static bool isFlurryStarted = false;
    public static bool isChartBoostStarted = false;
    public static bool isAdjustStarted = false;
    public static bool isMobileAppTrackingStarted = false;
    public static bool isVungleStarted = false;
    public static bool isAlertActive = false;
    public static bool shouldCheckHack = true;
    public static bool stopShowObjectInfoAfterHideDim = false;
    public static bool backFromFight = false;

	public static float BOOST_ACCELERATION_SECONDS = 0.05f;
	public static float BOOST_INVINCIBILITY_SECONDS = 1f;
	public static float BOOST_SPEED = 1700f;
	public static float delayBetweenInitPrefab = 0.015f;
	public static bool loadPrefabInBackground = true;
	public static string secKey = "YOUR_SECURITY_KEY";
	public static bool isMovingToFightScreen = false;
	public static bool loadingOpponent = false;

	public static Floor.BG_Type floorType = Floor.BG_Type.LEVEL4;
	public static bool isGemOnSale = false;

	public static bool isWeakConnection = false;

	public static bool isEditMode = false;
	public static bool isDraggingInEditMode = false;

	public static bool isTakingScreenhot = false;
    public static System.Random systemRandom = null;
    public static string platform = "android";

    public static bool hasHero = false;
    public static int heroLevel = -1;
    public static bool hasTeacher = false;
    public static int teacherLevel = -1;

    public static bool canBackToPosition = true;

	public static void SetScreenResolution()
	{
		// Example, portrait 720x1280 with orthographic size 5: the ratio is 1280/720 ≈ 1.778, the
		// new size is 5*1.778/1.5 ≈ 5.93, and ratioCamera ≈ 1.185. In landscape 1280x720 the ratio
		// is 0.5625, which gives 5*0.5625/0.667 ≈ 4.22. Camera.main must exist.
		screenWidth = Screen.width;
        screenHeight = Screen.height;
        if (screenWidth < screenHeight) // portrait
        {
            screenRatio = screenHeight / screenWidth;
            OLD_CAMERA_SIZE = Camera.main.orthographicSize;
			CURRENT_CAMERA_SIZE = (OLD_CAMERA_SIZE * screenRatio) / STANDARD_RATIO_PORTRAIT;
        }
        else // landscape
        {
			screenRatio = screenHeight / screenWidth;
			OLD_CAMERA_SIZE = Camera.main.orthographicSize;
			CURRENT_CAMERA_SIZE = (OLD_CAMERA_SIZE * screenRatio) / STANDARD_RATIO_LANDSCAPE;
        }
        
        // Scale against a 480x320 reference: 720x1280 gives ratioX 1.5 and ratioY 4.
        ratioX = (Screen.width / STANDARD_WIDTH);
		ratioY = (Screen.height / STANDARD_HEIGHT);

		ratioCamera = (CURRENT_CAMERA_SIZE/OLD_CAMERA_SIZE);
	}

	/// <summary>
	/// Not every flag is reset. The service-start flags, isCheat, isProd, isTablet, isUHD and
	/// frameId keep their values. gameCameraShouldUpdate ends up false, although it starts out
	/// true.
	/// </summary>
	public static void Reset()
	{
		isOnMainMenu = false;
		isPurchasing = false;
		isZooming = false;
		isDraggingCamera = false;
		gameCameraShouldUpdate = false;
		isViewingOther = false;
		shouldUpdateTouch = true;
		openingShopOrCampaign = false;
        openingPopup = false;
        isClosingPopup = false;
        sourceFileChanged = false;
        isScreenLoaded = false;
		openingPopup = false;
		isAnimatingPopup = false;
		
		isInappBillingAvailable = false;
		isMovingToFightScreen = false;
		loadingOpponent = false;
		isWeakConnection = false;
		isDraggingInEditMode = false;
		isEditMode = false;
        hasHero = false;
        heroLevel = -1;
        hasTeacher = false;
        teacherLevel = -1;
		
		isTakingScreenhot = false;
	}
}
