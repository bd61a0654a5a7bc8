/// <summary>
/// Represents the floor that the objects are found in.
/// </summary>
using UnityEngine;
using System.Collections.Generic;

public class Floor : TouchableObject 
{
	public enum BG_Type
	{
		NULL = 0,
		LEVEL1 = 1,
		LEVEL2 = 2,
		LEVEL3 = 3,
		LEVEL4 = 4,
	}
	/* Constants */
	public const float FLOOR_X_Z_DEPTH_APART = 1;
	public const float FLOOR_Y_Z_DEPTH_APART = 1;
	
	private const float TEXTURE_WIDTH = 1025; // Note for asset maker: you might have to change this if the x bounds of the floor are not 1025.  Need to do this for bg tiles as well.
	private const float TEXTURE_HEIGHT = 769; // Note for asset maker: you might have to change this if the y bounds of the floor are not 769.  Need to do this for bg tiles as well.
	
	// Note for asset maker: you might have to change this if the number of tiles on the x or y axis are not 40.  Need to do this for bg tiles as well.
	public const int NUM_X_TILES = 40;
	public const int NUM_Y_TILES = 40;
	public const int START_TILE_X_INDEX = 21;
	public const int END_TILE_X_INDEX = 60;
	public const int START_TILE_Y_INDEX = 22;
	public const int END_TILE_Y_INDEX = 61;

	// Max tiles that we need to build world
	public const int MAX_X_TILES = 90;
	public const int MAX_Y_TILES = 90;
	public static float tileHeight;
	public static float tileWidth;

	public static int DROP_EXTEND_AREA = 3;
	public static int numXTiles = 20;
	public static int numYTiles = 20;
	
	public static Floor Instance{ get; private set;}
	public Transform child;
	public BuildingPrefab buildingPrefab;

	// Fill Tile for purposed
	private static int numTilesOneSide = 0;
	private static float skewAngle = 0;
	private static float floorWidth = 0;
	private static float floorTileUnit = 0;
	private static float angleFactor = 0;	
	private static float rootFloorWorldX = 0;
	private static float rootFloorWorldZ = 0;
	private static float floorAngleX = 0;
	private static float floorAngleZ = 0;
	private static Vector3 floorVectorX;
	private static Vector3 floorVectorZ;
	
	
	/* Private Attributes */
	private BG_Type bgType = BG_Type.LEVEL1;
	private Transform thisTransform;
	private Vector3 currentTouchToWorld;
	private ObjectManager objectManager;
	private Tile.Type[,] tiles;
	private Vector3[,] tileCenterPositions;
	private List<Tile> passedTiles;
	private List<Tile> newTiles;
	
	//Sorted empty list
	private static List<Tile> emptyTiles = null;
	
	// Floor material
	public Renderer floorRenderer;
	private Material mat;

	float delaySecondsToDropSoldier = 0.6f;
	float secondToDropSoldier = 0.1f;
	float elapsedSeconds = 0;
	bool canHoldToDropSoldier = true;
	bool canDropUnit = true;
	bool isTouchHolding = false;

	public void Init(bool isFromCampaign = false, int campaignLevel = 1)
	{
		Instance = this;

	
		if(isFromCampaign)
		{
			int bgLevel = 1;
			if(campaignLevel <= 3) // for Tutorial
			{
				bgLevel = campaignLevel % 3;
				if(bgLevel == 2)
				{
					SwitchBackground(BG_Type.LEVEL4);
				}
				else
					if(bgLevel == 1)
					{
						SwitchBackground(BG_Type.LEVEL2);
					}
					else
					{
						SwitchBackground(BG_Type.LEVEL3);
					}
			}
			else if(campaignLevel <= 49)
			{
				bgLevel = campaignLevel % 2;
				if(bgLevel == 1)
				{
					SwitchBackground(BG_Type.LEVEL2);
				}
				else
					if(bgLevel == 0)
					{
						SwitchBackground(BG_Type.LEVEL4);
					}
			}
			else
				SwitchBackground(BG_Type.LEVEL3);
		}
		else
			SwitchBackground(BG_Type.LEVEL1);

		passedTiles = new List<Tile>();
		newTiles = new List<Tile>();
		emptyTiles = new List<Tile> ();
	}

	private void UnloadBackground()
	{
		if(child != null)
		{
			buildingPrefab = child.GetComponent<BuildingPrefab>();
			buildingPrefab.UnLoad();
			
			MyPoolManager.DespawnPrefab(child);
		}
	}

	public void SwitchBackground(BG_Type bgTypeTmp = BG_Type.LEVEL1)
	{
		bgType = bgTypeTmp;

		#region Switch floor
		UnloadBackground();

		// Spawn new background
		child = MyPoolManager.Spawn ("Background");
		buildingPrefab = child.GetComponent<BuildingPrefab>();
		buildingPrefab.Init("Background");

		// Init background mesh
		switch(bgType)
		{
		
		case BG_Type.LEVEL1:
			buildingPrefab.SetLevel(1);

			Color color = Color.white;

			mat = child.gameObject.GetComponentInChildren<BuildingSprite>().GetComponent<Renderer>().sharedMaterial;
			floorRenderer = buildingPrefab.buildingAssetsTransform.Find("Tiled_Grass").GetComponent<Renderer>();
			Manager.materialManager.SetColor (color);
			break;
		case BG_Type.LEVEL2:
			buildingPrefab.SetLevel(2);
			color = Color.white;
			mat = child.gameObject.GetComponentInChildren<BuildingSprite>().GetComponent<Renderer>().sharedMaterial;

			floorRenderer = buildingPrefab.buildingAssetsTransform.Find("Tiled_Asphalt").GetComponent<Renderer>();
			Manager.materialManager.SetColor(color);
			floorRenderer.material.color = color;
			mat.color = color;
			break;
		case BG_Type.LEVEL3:
			buildingPrefab.SetLevel(3);
			color = Color.white;
		
			mat = child.gameObject.GetComponentInChildren<BuildingSprite>().GetComponent<Renderer>().sharedMaterial;
			
			floorRenderer = buildingPrefab.buildingAssetsTransform.Find("Sprite_Batcher").GetComponent<Renderer>();
			Manager.materialManager.SetColor (color);
			floorRenderer.material.color = color;
			mat.color = color;
			break;
		case BG_Type.LEVEL4:
			buildingPrefab.SetLevel(4);
			color = Color.white;
	
			mat = child.gameObject.GetComponentInChildren<BuildingSprite>().GetComponent<Renderer>().sharedMaterial;

			floorRenderer = buildingPrefab.buildingAssetsTransform.Find("Tiled_Grass").GetComponent<Renderer>();
			Manager.materialManager.SetColor(color);
			break;
		}

		// Update background property
		child.parent = transform;
		thisTransform = child;
		Utils.SetPositionY(thisTransform, ZDepthMap.Get(ZDepthMap.Type.FLOOR));

		#endregion

	}

	public BG_Type GetCurrentBackgroundType()
	{
		return bgType;
	}
	
	void OnDestroy()
	{
	}

	public void Reset()
	{
		#region Destroy by pool

		UnloadBackground();

		#endregion

		Instance = null;
		activeTouch = null;
		currentTouch = null;
	}
		
	public override void SetTouchPosition()
	{
		x = cameraUseToDetectTouch.WorldToScreenPoint(floorRenderer.bounds.min).x;
		y = cameraUseToDetectTouch.WorldToScreenPoint(floorRenderer.bounds.min).y;
		width = cameraUseToDetectTouch.WorldToScreenPoint(floorRenderer.bounds.max).x - x;
		height = cameraUseToDetectTouch.WorldToScreenPoint(floorRenderer.bounds.max).y - y;
	}
	
	public override void InitProperties()
	{
		base.InitProperties();
	}

	public static float GetZdepthTile()
	{
		return FLOOR_X_Z_DEPTH_APART;
	}
	
	public void SetProperties()
	{
		// Initialize the tile-related factors necessary for converting between world and tile coordinates
		InitFactors();
		
		// Need to initialize all of the tiles.
		InitTiles();

		// Calculate the world position of all the tiles
		PreCalculateTilePositions ();
	}
	
	/// <summary>
	/// Need to initialize the five math factors used to convert world coordinates into tile coordinates.
	/// </summary>
	private void InitFactors()
	{
		// According to the floor texture which we have, each tile box is Width: 50, Height: 37.512
		// We can calculate the unit floor tile based on that
		tileWidth = 25;
		tileHeight = 18.756098f;

		// The skew angle is CONSTANT.  Calculated as the arctan(projected height / projected width) = arctan((1/2*TEXTURE_HEIGHT/32)/(1/2*TEXTURE_WIDTH/32))
		// = arctan(.75)
		skewAngle = Mathf.Atan(tileHeight / tileWidth);			
		// Floor width refers to the infinite width of the skewed floor texture.  Will be larger than 40x40 because of right angles.  We need therefor to know the diagonal 
		// of the texture in order to find out its width.  That is found to be sqrt(TEXTURE_WIDTH^2 + TEXTURE_HEIGHT^2)
		floorWidth = Mathf.Sqrt(TEXTURE_WIDTH * TEXTURE_WIDTH + TEXTURE_HEIGHT * TEXTURE_HEIGHT);
		// floorTileUnit is the distance (in world coordinates) of the diagonal of a single tile.
		floorTileUnit = Mathf.Sqrt(tileWidth * tileWidth + tileHeight * tileHeight) * .5f;
		
		// angleFactor is the multiplier used to scale the projection of a vector onto the x or y tile vectors in order to get world coordinates into tile coordinates.
		// This is how many times one must multiple the unit vector (floorVectorX or floorVectorZ) by to get the floorVector for a given world position.
		angleFactor = Mathf.Tan(skewAngle * 2);
		
		// The number of tiles one side (the total extent of the floor area, counting the diagonal).
		numTilesOneSide = (int)Mathf.Ceil(floorWidth / floorTileUnit);
		
		// Because the center of the floor tile is at x and z 0, but because the floor texture is offset by approx 1025 units (by default) the rootFloorWorld
		// factors offset to allow us to do world-to-tile calculations as though the floor texture is CENTERED on the origin.
		rootFloorWorldX = TEXTURE_WIDTH -  thisTransform.localPosition.x;
		rootFloorWorldZ = - (tileHeight / 2.0f);
		
		// Since the floor tile is skewed, we need to calculate the angle of skew.  This angle can be derived from the skewAngle, since one direction is the positive, and 
		// one direction is the negative, of the skewAngle.  This is how the rest of the gameplay code knows the world position to place a character at for a given tile.
		floorAngleX = skewAngle;
		floorAngleZ = floorAngleX - (skewAngle * 2);
		// Being the two vectors which represent the x tiles (lowest terms), and the z tiles (lowest terms) in world coordinates.
		floorVectorX = Utils.GetXZVectorByAngle(-Vector3.right, floorAngleX * Mathf.Rad2Deg);
		floorVectorZ = Utils.GetXZVectorByAngle(-Vector3.right, floorAngleZ * Mathf.Rad2Deg);
	}
	
	private void InitScreenCorners()
	{
		Transform topLeft = thisTransform.Find("TopLeft");
		topLeft.localScale *= ((GetComponent<Renderer>().bounds.size.x / 2f) + tileWidth * 2) / topLeft.GetComponent<Renderer>().bounds.size.x;
		topLeft.position = new Vector3(GetComponent<Renderer>().bounds.min.x / 2f + tileWidth, ZDepthMap.Get(ZDepthMap.Type.BACKGROUND_TREE), GetComponent<Renderer>().bounds.max.z / 2f);
		
		Transform topRight = thisTransform.Find("TopRight");
		topRight.localScale *= (GetComponent<Renderer>().bounds.size.x / 2f) / topRight.GetComponent<Renderer>().bounds.size.x;
		topRight.position = new Vector3(GetComponent<Renderer>().bounds.max.x / 2f, ZDepthMap.Get(ZDepthMap.Type.BACKGROUND_TREE), GetComponent<Renderer>().bounds.max.z / 2f);
		
		Transform bottomLeft = thisTransform.Find("BottomLeft");
		bottomLeft.localScale *= ((GetComponent<Renderer>().bounds.size.x / 2f) + tileWidth * 2) / bottomLeft.GetComponent<Renderer>().bounds.size.x;
		bottomLeft.position = new Vector3(GetComponent<Renderer>().bounds.min.x / 2f + tileWidth, ZDepthMap.Get(ZDepthMap.Type.BACKGROUND_TREE), GetComponent<Renderer>().bounds.min.z / 2f);
		
		Transform bottomRight = thisTransform.Find("BottomRight");
		bottomRight.localScale *= (GetComponent<Renderer>().bounds.size.x / 2f) / bottomRight.GetComponent<Renderer>().bounds.size.x;
		bottomRight.position = new Vector3(GetComponent<Renderer>().bounds.max.x / 2f, ZDepthMap.Get(ZDepthMap.Type.BACKGROUND_TREE), GetComponent<Renderer>().bounds.min.z / 2f);
	}

	public void SetObjectManager(ObjectManager aObjectManager)
	{
		objectManager = aObjectManager;
	}

	/// <summary>
	/// Initializes the tiles of the floor.
	/// </summary>
	private void InitTiles()
	{
		// The tiles[i, j] array will come to hold the SPECIAL mapping of all the tiles of the floor that have some association with functionality.
		// i.e. if tiles[i, j] == HIDDEN, there is no obstacle, nor decoration, nor resource, er barracks, etc.  It remains to be seen whether or not we need
		// this array, or if knowing that the functionality is already in the world will be sufficient.
		tiles = new Tile.Type[NUM_X_TILES, NUM_Y_TILES];
		for (int i = 0; i < NUM_X_TILES; i++)
		{
			for (int j = 0; j < NUM_Y_TILES; j++)
			{
                tiles[i, j] = Tile.Type.EMPTY;
			}
		}
	}
	
	public void PreSortEmptyList()
	{
		if (emptyTiles.Count == 0)
		{
			System.Action action = new System.Action(() =>
                {
                    SortEmptyList();
                });
			
			UnityThreadHelper.CreateThread (action);
		}
	}
	
	private void RemoveFromEmptyList(Tile aTile)
	{
		int index = -1;
		for (int i = emptyTiles.Count - 1; i >= 0; i--)
		{
			if (aTile.xPos == emptyTiles[i].xPos && aTile.yPos == emptyTiles[i].yPos)
			{
				index = i;
				break;
			}
		}
		
		if (index >= 0)
		{
			// Remove aTile from emptyTiles
			emptyTiles.RemoveAt(index);
			emptyTiles.Sort(delegate(Tile x, Tile y)
            {
                return x.distanceToCenter.CompareTo(y.distanceToCenter);
            });
		}
	}
	
	private void SortEmptyList()
	{
		emptyTiles.Clear();

		Tile centerTile = GetCenter();
		for (int i = 0; i < NUM_X_TILES; i++)
		{
			for (int j = 0; j < NUM_Y_TILES; j++)
			{
				if (IsEmptyTile(i + START_TILE_X_INDEX, j + START_TILE_Y_INDEX))
				{
					emptyTiles.Add(new Tile(i + START_TILE_X_INDEX, j + START_TILE_Y_INDEX, centerTile, Tile.Type.EMPTY));
				}
			}
		}
		
		isEmptyListLoaded = true;
	}

	private bool isEmptyListLoaded = false;
	public bool IsEmptyListLoaded
	{
		get {
			return isEmptyListLoaded;
		}
	}

    private void AddToEmptyList(Tile aTile)
    {
        emptyTiles.Add(aTile);
        emptyTiles.Sort(delegate(Tile x, Tile y)
            { 
            return x.distanceToCenter.CompareTo(y.distanceToCenter);
            });
    }
    
    private void ReSortEmptyList(Tile centerTile)
    {
        int count = emptyTiles.Count;
        for (int i = 0; i < count; i++) emptyTiles[i].SetDistace(centerTile);
        
        emptyTiles.Sort(delegate(Tile x, Tile y)
        { 
            return x.distanceToCenter.CompareTo(y.distanceToCenter);
        });
    }
    
	
	// Methods for setting different tiles to different Type.
	public bool SetTile(Tile tile, Tile.Type type)
	{
		return SetTile(tile.xPos, tile.yPos, type);
	}
	
	public bool SetTile(int tileX, int tileY, Tile.Type type)
	{
		if (IsValidTile(tileX, tileY))
		{
			tiles[tileX - START_TILE_X_INDEX, tileY - START_TILE_Y_INDEX] = type;
			return true;
		}
		return false;
	}
	
	public bool SetTiles(Tile startTile, int numTiles, Tile.Type type)
	{
		return SetTiles(startTile.xPos, startTile.yPos, numTiles, type);
	}

	public bool SetTiles(int startTileX, int startTileY, int numTiles, Tile.Type type)
	{
		
		for (int i = startTileX; i < startTileX + numTiles; i++)
		{
			for (int j = startTileY; j < startTileY + numTiles; j++)
			{
				if (IsValidTile(i, j))
				{
					tiles[i - START_TILE_X_INDEX, j - START_TILE_Y_INDEX] = type;
				}
			}
		}
		
		return true;
	}


	public bool SetTiles(int startTileX, int startTileY, int numXTiles, int numYTiles, Tile.Type type)
	{
		for (int i = startTileX; i < startTileX + numXTiles; i++)
		{
			for (int j = startTileY; j < startTileY + numYTiles; j++)
			{
				if (IsValidTile(i, j))
				{
					tiles[i - START_TILE_X_INDEX, j - START_TILE_Y_INDEX] = type;
				}
			}
		}

		return true;
	}
    
    public void ShowOccupiedTiles(string message = "")
    {
        string occupiedTilesStr = string.Empty;
        for (int i = 0; i < 40; i++)
        {
            for (int j = 0; j < 40; j++)
                if (tiles[i, j] == Tile.Type.OCCUPIED)
                    occupiedTilesStr += "(" + (i + START_TILE_X_INDEX) + "," + (j + START_TILE_Y_INDEX) + "),";
        }
    }
	
	// Methods for checking different tiles fall into different categories.
	public bool IsTileInMap(Tile tile)
	{
		return IsTileInMap(tile.xPos, tile.yPos);
	}
	
	public bool IsTileInMap(int tileX, int tileY)
	{
		return tileX <= MAX_X_TILES && tileX >= 0 &&  tileY >= 0 && tileY <= MAX_Y_TILES;
	}

	public Tile.Type GetTile(Tile tile)
	{
		return GetTile(tile.xPos, tile.yPos);
	}
	
	public Tile.Type GetTile(int tileX, int tileY)
	{
		if (IsValidTile(tileX, tileY))
		{
			return tiles[tileX - START_TILE_X_INDEX, tileY - START_TILE_Y_INDEX];
		}
		return Tile.Type.INVALID;
	}
	
	public bool IsValidTile(int tileX, int tileY)
	{
		return START_TILE_X_INDEX <= tileX && tileX <= END_TILE_X_INDEX && START_TILE_Y_INDEX <= tileY && tileY <= END_TILE_Y_INDEX;
	}
	
	public bool IsValidTile(Tile tile)
	{
		return IsValidTile(tile.xPos, tile.yPos);
	}

	public bool IsEmptyTile(Tile tile)
	{
		return IsEmptyTile(tile.xPos, tile.yPos);
	}

	public bool IsEmptyTile(int tileX, int tileY)
	{
		return (GetTile(tileX, tileY) == Tile.Type.EMPTY);
	}
	
	public bool IsHiddenTile(Tile tile)
	{
		return IsHiddenTile(tile.xPos, tile.yPos);
	}
	
	public bool IsHiddenTile(int tileX, int tileY)
	{
		return GetTile(tileX, tileY) == Tile.Type.HIDDEN;
	}
	
	public bool IsObstacleOrDecorationTile(Tile tile)
	{
		return IsObstacleOrDecorationTile(tile.xPos, tile.yPos);
	}
	
	public bool IsObstacleOrDecorationTile(int tileX, int tileY)
	{
		return GetTile(tileX, tileY) == Tile.Type.OBSTACLE_OR_DECORATION;
	}
	
	public bool IsObstacleTile(int tileX, int tileY, int numTiles)
	{
		bool isObstacle = false;
		for (int i = tileX; i < (tileX + numTiles); i++)
		{
			for (int j = tileY; j < (tileY + numTiles); j++)
			{
				if (GetTile(i, j) == Tile.Type.OBSTACLE)
				{
					isObstacle = true;
					return isObstacle;
				}
			} 
		}
		return isObstacle;
	}

	public bool IsTileInFloorArea(int tileX, int tileY)
	{
		return ((START_TILE_X_INDEX - DROP_EXTEND_AREA < tileX && tileX < START_TILE_X_INDEX) || (END_TILE_X_INDEX < tileX && tileX < END_TILE_X_INDEX + DROP_EXTEND_AREA)) && (START_TILE_Y_INDEX - DROP_EXTEND_AREA < tileY && tileY < END_TILE_Y_INDEX + DROP_EXTEND_AREA) || 
			       ((START_TILE_Y_INDEX - DROP_EXTEND_AREA < tileY && tileY < START_TILE_Y_INDEX) || (END_TILE_Y_INDEX < tileY && tileY < END_TILE_Y_INDEX + DROP_EXTEND_AREA)) && (START_TILE_X_INDEX - DROP_EXTEND_AREA < tileX && tileX < END_TILE_X_INDEX + DROP_EXTEND_AREA);
	}

	public bool IsTileExceedFloorArea(int tileX, int tileY)
	{
		return tileX <= START_TILE_X_INDEX - DROP_EXTEND_AREA || tileX >= END_TILE_X_INDEX + DROP_EXTEND_AREA || tileY <= START_TILE_Y_INDEX - DROP_EXTEND_AREA || tileY >= END_TILE_Y_INDEX + DROP_EXTEND_AREA;
	}

	public bool IsWalkable(int tileX, int tileY)
	{
		return IsValidTile(tileX, tileY) && IsEmptyTile(tileX, tileY);
	}

	/// <summary>
	/// Gets the tile x offset.
	/// </summary>					
	/// <returns>The x tile offset.</returns>
	public int GetXFightScreenOffset()
	{
		return START_TILE_X_INDEX - DROP_EXTEND_AREA;
	}

	/// <summary>
	/// Gets the tile y offset.
	/// </summary>					
	/// <returns>The y tile offset.</returns>
	public int GetYFightScreenOffset()
	{
		return START_TILE_Y_INDEX - DROP_EXTEND_AREA;
	}

	public int GetXTileOffset()
	{
		return START_TILE_X_INDEX;
	}
	
	public int GetYTileOffset()
	{
		return START_TILE_Y_INDEX;
	}

	public float GetTileZDepth(Tile tile)
	{
		return GetTileZDepth (tile.xPos, tile.yPos);
	}

	public float GetTileZDepth(int tileX, int tileY)
	{
		return (80 - tileX) * FLOOR_X_Z_DEPTH_APART + tileY * FLOOR_Y_Z_DEPTH_APART;
	}



	public float GetMaxZDepth()
	{
		return GetTileZDepth (0, END_TILE_Y_INDEX);
	}

	public void CloneToFloorMap(FloorMap floorMap)
	{
		// Need to mark the invalid floor as blocked
		for (int i = 0; i < NUM_X_TILES; i++)
		{
			for (int j = 0; j < NUM_Y_TILES; j++)
			{
				if (!IsValidTile(i + START_TILE_X_INDEX, j + START_TILE_Y_INDEX))
				{
					floorMap.MarkTileAsBlocked(i + DROP_EXTEND_AREA, j + DROP_EXTEND_AREA);
				}
			}
		}
	}
    
    public Tile FindNearestEmptyPlace(int numTilesOccupied)
	{	
        Vector3 screenCenterInWorld = Director.Instance.currentScreen.screenCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
        Tile screenCenterTile = WorldToTile(screenCenterInWorld.x, screenCenterInWorld.z);
        
        ReSortEmptyList(screenCenterTile);
        
		foreach (Tile aEmptyTile in emptyTiles)
		{
			bool fulfill = true;
			for (int j = aEmptyTile.xPos; j < aEmptyTile.xPos + numTilesOccupied; j++)
			{
				for (int k = aEmptyTile.yPos; k < aEmptyTile.yPos + numTilesOccupied; k++)
				{
					if (!IsValidTile(j, k) || !IsEmptyTile(j, k))
					{
						fulfill = false;
						break;
					} 
				}
			}
			if (fulfill)
			{
				return aEmptyTile;
			}
		}
        
        Debug.LogError("FindNearestEmptyPlace can not find valid tile to place object");
		return screenCenterTile;
	}
	public Tile FindRandomEmptyPlace(int numTilesOccupied)
	{
		List<Tile> listEmptyTile = new List<Tile>(emptyTiles);
		while(listEmptyTile.Count > 0) 
		{
			int index = Random.Range(0, listEmptyTile.Count - 1);
			Tile aEmptyTile = listEmptyTile[index];
			bool fulfill = true;
			for (int j = aEmptyTile.xPos; j < aEmptyTile.xPos + numTilesOccupied; j++)
			{
				for (int k = aEmptyTile.yPos; k < aEmptyTile.yPos + numTilesOccupied; k++)
				{
					if (!IsValidTile(j, k) || !IsEmptyTile(j, k))
					{
						fulfill = false;
						break;
					} 
				}
			}
			if (fulfill)
			{
				return aEmptyTile;
			}
			listEmptyTile.RemoveAt(index);
		}
		return null;

	}
	
	private bool Contains(List<Tile> list, Tile tile)
	{
		int count = list.Count;
		for (int i = 0; i < count; i++)
		{
			if (list[i].IsEqual(tile))
				return true;
		}
		
		return false;
	}
	
	public void CalculateCurrentTouchInWorld(UniTouch touch)
	{
		currentTouchToWorld = GetCurrentTouchInWorld(touch);
	}

	protected override void HandleButtonDown(UniTouch touch)
	{
		canHoldToDropSoldier = true;

		Global.gameCameraShouldUpdate = true;
		elapsedSeconds = 0;
		canDropUnit = true;
		isTouchHolding = false;
	}

	protected override void HandleButtonCancel()
	{

	}
	
	protected override void HandleButtonHold(UniTouch touch)
	{
		// Only for battle screen
		if(Director.Instance.IsFightScreen())
		{
			if(UniTouch.numActive > 1 || !canHoldToDropSoldier)
			{
				canHoldToDropSoldier = false;
				return;
			}

			if(Global.gameCameraShouldUpdate && !Global.isZooming)
			{
				if(Mathf.Abs(touch.x  - touch.startX) > 10 || Mathf.Abs(touch.y - touch.startY) > 10)
				{
					canHoldToDropSoldier = false;
				}
			}

			if(touch.elapsedSeconds > delaySecondsToDropSoldier && canHoldToDropSoldier
			   && touch.elapsedSeconds - elapsedSeconds > secondToDropSoldier )
			{
				Global.gameCameraShouldUpdate = false;
				elapsedSeconds = touch.elapsedSeconds;
			
				Tile touchTile = WorldToTile(touch);
				Director.Instance.CurrentScreen.HoldFloor(WorldToTile(touch), isTouchHolding);
				isTouchHolding = true;
			}
		}
	}
	
	protected override void HandleButtonPress(UniTouch touch)
	{
		// Check village edit mode
		if(EditVillageUI.Instance != null && !EditVillageUI.Instance.currentObjectPlaced && EditVillageUI.Instance.isDraggingBuilding)
			return;

		// Check animate UI popup
		if (Global.isAnimatingPopup)
		{
			return;
		}


		if (objectManager != null && !Global.isZooming && canHoldToDropSoldier) {		
			objectManager.HandleFloorPressed();
			
			Tile touchTile = WorldToTile(touch);
			Director.Instance.CurrentScreen.TouchFloor(WorldToTile(touch));
		}

		// Hide tooltip magnify
		if(UIClanChat.Instance != null) UIClanChat.Instance.HideTipbox();

	}


    #region FillTiles
    /// <summary>
	/// Gets the nearest tile to a world position
	/// </summary>
	public Tile WorldToTile (UniTouch touch)
	{		
		return WorldToTile(currentTouchToWorld.x, currentTouchToWorld.z);
	}
	
	/// <summary>
	/// Gets the nearest tile to a world position
	/// </summary>
	/// <param name="x">x.</param>
	/// <param name="y">The world z value.</param>
	public Tile WorldToTile (float x, float y)
	{
		Tile tile = new Tile(WorldToTileX(x, y), WorldToTileY(x, y));
		return tile;
	}

	/// <summary>
	/// Gets the part of the world coordinates corresponding to the floorX axis.  The resulting float will represent a floating point multiplicand
	/// of the floorVectorX, which represents the FloorX vector with the lowest possible "coefficient", which is what we use to determine both the floorX
	/// and floorY of the associated tile.
	/// </summary>
	/// <returns>The part of the world coordinates corresponding to the floorX axis</returns>
	/// <param name="worldX">The world x position of the point to find.</param>
	/// <param name="worldY">The world z position of the point to find.</param>
	public float WorldToFloorX(float worldX, float worldY)
	{
		Vector3 worldPos = new Vector3(worldX + rootFloorWorldX, 0, worldY + rootFloorWorldZ);
		
		float angle = Utils.GetXZRadianAngle(worldPos, floorVectorX) ;
		float worldPointDistance = worldPos.magnitude; 
		
		return worldPointDistance * Mathf.Cos(angle) + worldPointDistance * Mathf.Sin(angle) / angleFactor;
	}
	
	/// <summary>
	/// Gets the part of the world coordinates corresponding to the floorY axis.  The resulting float will represent a floating point multiplicand
	/// of the floorVectorZ, which represents the FloorY vector with the lowest possible "coefficient", which is what we use to determine both the floorY
	/// and floorZ of the associated tile.
	/// </summary>
	/// <returns>The part of the world coordinates corresponding to the floorY axis.</returns>
	/// <param name="worldX">The world x position of the point to find. </param>
	/// <param name="worldZ">The world z position of the point to find. </param>
	public float WorldToFloorY(float worldX, float worldZ)
	{
		Vector3 worldPos = new Vector3(worldX + rootFloorWorldX, 0, worldZ + rootFloorWorldZ);
		
		float angle = Utils.GetXZRadianAngle(worldPos, floorVectorZ);
		float worldPointDistance = worldPos.magnitude;
		
		return worldPointDistance * Mathf.Cos(angle) - worldPointDistance * Mathf.Sin(angle) / angleFactor;
	}
	
	/// <summary>
	/// Gets the floorX of the world point, which is just the tileX
	/// </summary>
	/// <returns>The x axis.</returns>
	/// <param name="worldX">World x.</param>
	/// <param name="worldZ">World z.</param>
	public int WorldToTileX(float worldX, float worldZ)
	{
		return (int)(WorldToFloorX(worldX, worldZ) / floorTileUnit);
	}
	
	/// <summary>
	/// Gets the floorY of the world point, which is just the tileY
	/// </summary>
	/// <returns>The y axis.</returns>
	/// <param name="worldX">World x.</param>
	/// <param name="worldZ">World z.</param>
	public int WorldToTileY(float worldX, float worldZ)
	{
		return (int)(WorldToFloorY(worldX, worldZ) / floorTileUnit);
	}

	/// <summary>
	/// Converts the tile to world space coordinates.
	/// </summary>
	/// <returns>The tile to world coordinates.</returns>
	/// <param name="tileX">The x index of the tile.</param>
	/// <param name="tileY">The y index of the tile.</param>
	/// <param name="zDepth">Optional parameter to set the zDepth ("height") of the world point.</param>
	public Vector3 TileToWorld(int tileX, int tileY, float zDepth = 0)
	{
        tileX = Mathf.Min(Mathf.Max(tileX, 0), MAX_X_TILES - 1);
        tileY = Mathf.Min(Mathf.Max(tileY, 0), MAX_Y_TILES - 1);
        
        Vector3 leftTileCorner = tileCenterPositions[tileX, tileY];
        leftTileCorner = zDepth == 0 ? leftTileCorner : new Vector3(leftTileCorner.x, zDepth, leftTileCorner.z);
        return leftTileCorner;
	}
    
    private Vector3 PreCalTileToWorld(int tileX, int tileY)
    {
        Vector3 floorPoint = TileToFloor(tileX, tileY);
        
        Vector3 xVector = floorVectorX * floorPoint.x;
		Vector3 zVector = floorVectorZ * floorPoint.z;
        
        return xVector + zVector + new Vector3(-rootFloorWorldX, GetTileZDepth(tileX, tileY), -rootFloorWorldZ);
    }
	
	public Vector3 TileToWorld(Tile tile, float zDepth = 0)
	{
		return TileToWorld(tile.xPos, tile.yPos, zDepth);
	}

	public Vector3 TopTileToWorld(Tile tile, float zDepth = 0)
	{
		return TopTileToWorld (tile.xPos, tile.yPos, zDepth);
	}

	public Vector3 TopTileToWorld(int tileX, int tileY, float zDepth = 0)
	{
		return TileToWorld(tileX, tileY, zDepth) + tileHeight / 2 * Vector3.forward;
	}

	public Vector3 BottomTileToWorld(Tile tile, float zDepth = 0)
	{
		return BottomTileToWorld (tile.xPos, tile.yPos, zDepth);
	}
	
	public Vector3 BottomTileToWorld(int tileX, int tileY, float zDepth = 0)
	{
		return TileToWorld(tileX, tileY, zDepth) - tileHeight / 2  * Vector3.forward;
	}

	public Vector3 LeftTileToWorld(Tile tile, float zDepth = 0)
	{
		return LeftTileToWorld (tile.xPos, tile.yPos, zDepth);
	}
	
	public Vector3 LeftTileToWorld(int tileX, int tileY, float zDepth = 0)
	{
		return TileToWorld(tileX, tileY, zDepth) - tileWidth / 2 * Vector3.right;
	}

	public Vector3 RightTileToWorld(Tile tile, float zDepth = 0)
	{
		return RightTileToWorld (tile.xPos, tile.yPos, zDepth);
	}

	public Vector3 RightTileToWorld(int tileX, int tileY, float zDepth = 0)
	{
		return TileToWorld(tileX, tileY, zDepth) + tileWidth / 2 * Vector3.right;
	}

	/// <summary>
	/// Converts the tile coordinates to floor coordinates.
	/// </summary>
	/// <returns>The floor coordinates.</returns>
	/// <param name="tileX">The x index of the tile.</param>
	/// <param name="tileY">The y index of the tile.</param>
	public Vector3 TileToFloor(int tileX, int tileY)
	{
		return new Vector3((tileX + .5f), 0, (tileY + .5f)) * floorTileUnit;
	}

	/// <summary>
	/// Translates the Vector3 point by the vector of floorX (the vector associated with the movement of 1 floorX).
	/// This is how we can get from one tile to the next.
	/// </summary>
	/// <returns>The point by floorX.</returns>
	/// <param name="point">The point to be translated.</param>
	/// <param name="factor">The factor by which to multiply the Translate_FloorX vector.</param>
	public Vector3 TranslatePointByFloorX(Vector3 point, float factor)
	{
		return point + factor * floorVectorX;
	}
	
	/// <summary>
	/// Translates the Vector3 point by the vector of floorY (the vector associated with the movement of 1 floorY).
	/// This is how we can get from one tile to the next.
	/// </summary>
	/// <returns>The point by floorY.</returns>
	/// <param name="point">The point to be translated.</param>
	/// <param name="factor">The factor by which to multiply the Translate_FloorY vector.</param>
	public Vector3 TranslatePointByFloorY(Vector3 point, float factor)
	{
		return point + factor * floorVectorZ;
	}

	public float GetTileHeight()
	{
		return tileHeight;
	}

	public float GetTileWidth()
	{
		return tileWidth;
	}

	#endregion

	#region Tile_Position_Needed_In_Game

   	/// <summary>
	/// Gets the center tile of the floor.
	/// </summary>
	/// <returns>The center.</returns>
	public static Tile GetCenter()
	{
		return new Tile(START_TILE_X_INDEX + (END_TILE_X_INDEX - START_TILE_X_INDEX) / 2, START_TILE_Y_INDEX + (END_TILE_Y_INDEX - START_TILE_Y_INDEX) / 2);
	}

	public static Tile GetBottom()
	{
		return new Tile(START_TILE_X_INDEX, END_TILE_Y_INDEX);
	}

	public static Tile GetTop()
	{
		return new Tile(END_TILE_X_INDEX, START_TILE_Y_INDEX);
	}

	public static Tile GetRightCorner()
	{
		return new Tile(END_TILE_X_INDEX, 52);
	}
	
	public static Tile GetLeftCorner()
	{
		return new Tile(START_TILE_X_INDEX - DROP_EXTEND_AREA, START_TILE_Y_INDEX - DROP_EXTEND_AREA);
	}

   

	void PreCalculateTilePositions()
    {
        tileCenterPositions = new Vector3[MAX_X_TILES, MAX_Y_TILES];
        for (int i = 0; i < MAX_X_TILES; i++)
        {
            for (int j = 0; j < MAX_Y_TILES; j++)
            {
                tileCenterPositions[i, j] = PreCalTileToWorld(i, j);
            }
        }
    }
	#endregion
}
