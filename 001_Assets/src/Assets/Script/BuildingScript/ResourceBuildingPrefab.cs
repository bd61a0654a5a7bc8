/*
 * Extends the building prefab to show a resource amount as a sprite frame and to emit particles
 * from a child ParticleSystem. Each call looks up its child component afresh rather than trusting
 * the cached field, and skips the visual when none exists.
 */
using UnityEngine;


public class ResourceBuildingPrefab : BuildingPrefab {
    private ResourceSpriteAnimator resourceSprite;
    private ParticleSystem goldEmitter;
	private int resourceLevel;

	public override void SetLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false, bool hideShadow = false)
	{
		base.SetLevel(buildingLevel, isCampaign, type, isFirstInit, hideShadow);
		resourceSprite = GetComponentInChildren<ResourceSpriteAnimator>();
	}
	
	public override void SetResource(int inputValue, bool playAnimation = true)
	{
		resourceSprite = GetComponentInChildren<ResourceSpriteAnimator>();

		resourceLevel = inputValue;
		if (resourceSprite != null) {
			resourceSprite.SetFrame(inputValue);
		}
	}
	
	public override void EmitResource(int size)
	{
		goldEmitter = GetComponentInChildren<ParticleSystem>();
		if (goldEmitter != null) {
			goldEmitter.Emit(size);
		}
	}
}
