/*
 * A SpriteAnimator with no additions, found by this type in ResourceBuildingPrefab.
 */
using UnityEngine;

public class ResourceSpriteAnimator : SpriteAnimator {
}
