/*
 * Keeps the inherited flag in step with Unity's renderer visibility callbacks.
 */
using UnityEngine; 

public class BuildingSpriteVisibleCheck : BuildingSprite {
	void OnBecameInvisible() {
        isVisible = false;
    }

    void OnBecameVisible() {
        isVisible = true;
    }
}
