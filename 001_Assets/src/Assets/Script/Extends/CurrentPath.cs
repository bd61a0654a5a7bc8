/*
 * Caches one finished path search for a unit type and attack position, so a later unit starting
 * nearby can take it over. The constructor copies the move and wall lists, IsPath matches a cached
 * entry, and ReloadPath hands the stored path to a unit, calling FinishSearch before SetTarget.
 */
using System.Collections.Generic;
using UnityEngine;


public class CurrentPath {
    private int unitType;
    private Vector3 startPos;
    private Vector3 endPos;
    private Vector3 attackPos;
    private TileObject buildingScript;
    private bool isWallOnWay;

    private List<Vector3> movePath = new List<Vector3>();
    private List<Vector3> wallPath = new List<Vector3>();

    private bool isWallEffect = true;
    private int preferBuilding = -1;

    public CurrentPath(int sType, Vector3 sPos, Vector3 ePos, Vector3 aPos, 
        List<Vector3> mPath, List<Vector3> wPath, 
        bool isWall, bool jumpEnable, int pBuilding, TileObject tileObject) {

        unitType = sType;
        startPos = sPos;
        endPos = ePos;
        attackPos = aPos;
        // The Vector3 values are copied into this object's own lists, so later edits to the
        // caller's lists leave the cache unchanged.
        movePath.Clear();
        wallPath.Clear();
        movePath.AddRange(mPath);
        wallPath.AddRange(wPath);
        isWallOnWay = isWall;
        preferBuilding = pBuilding;
        buildingScript = tileObject;
        isWallEffect = jumpEnable;
       
    }

    public bool IsValid() {
        return buildingScript != null && buildingScript.IsExist(); 
    }

    public bool IsPath(int uType, Vector3 aPos) {
        return unitType == uType && attackPos == aPos;
    }

    public bool ReloadPath(Vector3 unitStartPos, UnitBaseObject unitScript) {
        
        // && binds tighter than ||, so a wall-effect mismatch rejects the path even when the
        // target is gone, while a wall breaker is rejected only if a non-wall target still exists.
        if (IsValid() && unitScript.unitType == (int)SoldierReference.UnitType.WALL_BREAKER && !buildingScript.IsWall()
            || isWallEffect != unitScript.IsWallEffect()) {
            return false;
        }
        
        if (IsValid() && unitType == unitScript.unitType 
            && unitScript.IsAttackUnit() && Vector3.Distance(startPos, unitStartPos) <= 1f) {
            unitScript.movePath.AddRange(movePath);
            unitScript.wallPath.AddRange(wallPath);
            unitScript.FinishSearch(isWallOnWay, preferBuilding, endPos, attackPos, true);
            unitScript.SetTarget(buildingScript);
            return true;
        }
        
        return false;
    }
}
