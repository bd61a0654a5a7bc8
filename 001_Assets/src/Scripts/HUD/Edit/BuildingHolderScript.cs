// One card of the edit mode's building inventory: the buildings of one type and level taken off the map, their
// count and icon; dragging (or tapping) the card takes the next one of them back onto the map.
using UnityEngine;
using System.Collections.Generic;

public class BuildingHolderScript : MonoBehaviour
{
    private const float DRAG_DISTANCE_TO_TAKE = 20f;

    public UILabel quantityLabel;
    public UISprite iconSprite;
    public GameObject emptyView;

    private List<TileObject> buildings = new List<TileObject>();
    private TileObject.Type buildingType = TileObject.Type.NULL;
    private int buildingLevel = -1;
    private Vector3 cachedPosition;
    private Vector2 dragDistance;
    private bool isTaken;

    public int QuantityAvailable
    {
        get { return buildings.Count; }
    }

    void Awake()
    {
        if (quantityLabel == null)
        {
            Transform label = transform.Find("Quantity");
            if (label != null) quantityLabel = label.GetComponent<UILabel>();
        }
        if (iconSprite == null)
        {
            Transform icon = transform.Find("Icon");
            if (icon != null) iconSprite = icon.GetComponent<UISprite>();
        }
        if (emptyView == null)
        {
            Transform empty = transform.Find("Empty");
            if (empty != null) emptyView = empty.gameObject;
        }
    }

    public void Init(TileObject building, int quantity, bool isRemoveAll)
    {
        buildings.Clear();
        buildingType = building.type;
        buildingLevel = building.level;
        if (iconSprite != null)
        {
            NGUITools.SetActive(iconSprite.gameObject, true);
            iconSprite.spriteName = building.reference != null ? building.reference.prefabName : building.type.ToString();
        }
        if (emptyView != null)
        {
            NGUITools.SetActive(emptyView, false);
        }
        UpdateQuantity(building, quantity);
    }

    public void InitEmpty()
    {
        buildings.Clear();
        buildingType = TileObject.Type.NULL;
        buildingLevel = -1;
        if (iconSprite != null)
        {
            NGUITools.SetActive(iconSprite.gameObject, false);
        }
        if (emptyView != null)
        {
            NGUITools.SetActive(emptyView, true);
        }
        UpdateQualityLabel(0);
    }

    public bool IsEmpty()
    {
        return buildings.Count == 0;
    }

    public bool IsThisBuilding(TileObject.Type bType, int bLevel)
    {
        return !IsEmpty() && buildingType == bType && buildingLevel == bLevel;
    }

    // The building goes onto the card (the quantity counts it once per unit, as the walls of a removed row come one by one).
    public void UpdateQuantity(TileObject building, int quantity)
    {
        for (int i = 0; i < quantity; i++)
        {
            if (!buildings.Contains(building))
            {
                buildings.Add(building);
            }
        }
        UpdateQualityLabel(buildings.Count);
    }

    public void UpdateQualityLabel(int quantity)
    {
        if (quantityLabel != null)
        {
            quantityLabel.text = quantity > 0 ? "x" + quantity : string.Empty;
        }
    }

    // Orders the cards of a full inventory by building type, then level.
    public void UpdateOrderInList()
    {
        if (!IsEmpty())
        {
            name = ((int)buildingType).ToString("D4") + "_" + buildingLevel.ToString("D2");
        }
    }

    public void CachePositionForDrag()
    {
        cachedPosition = transform.localPosition;
    }

    // The next wall of the card, taken off it (the wall tool places a row of them).
    public TileObject GetWallFromList()
    {
        TileObject wall = TakeBuilding();
        if (IsEmpty())
        {
            EditVillageUI.Instance.RemoveFromBuildingList(this);
        }
        return wall;
    }

    private TileObject TakeBuilding()
    {
        if (IsEmpty())
        {
            return null;
        }
        TileObject building = buildings[0];
        buildings.RemoveAt(0);
        UpdateQualityLabel(buildings.Count);
        return building;
    }

    // The next building of the card goes back onto the map, under the player's finger.
    private void MoveOutBuilding()
    {
        TileObject building = TakeBuilding();
        if (building == null)
        {
            return;
        }
        EditVillageUI.Instance.MoveBuilding(building, this);
        if (IsEmpty())
        {
            EditVillageUI.Instance.RemoveFromBuildingList(this);
        }
    }

    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            dragDistance = Vector2.zero;
            isTaken = false;
        }
    }

    // Dragging the card up out of the inventory takes a building; dragging sideways scrolls the inventory.
    void OnDrag(Vector2 delta)
    {
        if (isTaken || IsEmpty())
        {
            return;
        }
        dragDistance += delta;
        if (dragDistance.y > DRAG_DISTANCE_TO_TAKE && Mathf.Abs(dragDistance.y) > Mathf.Abs(dragDistance.x))
        {
            isTaken = true;
            transform.localPosition = cachedPosition;
            MoveOutBuilding();
        }
    }

    void OnClick()
    {
        if (!isTaken && !IsEmpty())
        {
            MoveOutBuilding();
        }
        isTaken = false;
    }

    public void Destroy()
    {
        buildings.Clear();
        Object.Destroy(gameObject);
    }
}
