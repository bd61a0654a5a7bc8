/*
 * Marks the unit as a shooter and makes it stop one tile short of its stand distance, or at
 * distance 0 for one call after a nearby-tile search.
 */
using UnityEngine;

public class DefendUnitShooting : DefendUnit {


    public override bool IsShootingUnit() {
        return true;
    }

    public override int GetStandDistance () {
        if (isSearchNearByTile) {
            isSearchNearByTile = false;
            return 0;
        }
        // Rounds up and subtracts one, so a standDistance of 2.3 gives 3 - 1 = 2.
        return (int) Mathf.Ceil(standDistance) - 1;
    }

}
