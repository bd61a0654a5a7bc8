/*
 * Base component for a building's visuals, which subclasses extend through the empty virtual
 * hooks. Init derives the names, and SetLevel unloads any current assets before loading the
 * level's assets, either at once or through a delayed coroutine. LoadPrefab fetches the level's
 * atlas texture from the bundle, spawns the pooled asset object under this transform and registers
 * its material. It then starts the object at alpha 0 and fades it in over 0.5 seconds. The
 * animation, particle and colour methods all read buildingPrefabData, so they only work once
 * LoadPrefab has run.
 */
using UnityEngine;
using System.Collections;

public class BuildingPrefab : MonoBehaviour {

	public string buildingName;
	public bool inBattle;
	public Vector3 namePosition;
	public Transform namePos;
	
	public BuildingSprite buildingSprite;
	public GameObject buildingAssets;
	public Transform buildingAssetsTransform;

	/// <summary>
	/// Passed to the pool spawn in LoadPrefab as its preload and cull-above counts.
	/// </summary>
	public int objectPreload = 1;
	public int objectCullAbove = 1;

	/// <summary>
	/// Set by SetLevel and used by LoadPrefab to build the "lvl" + level texture path and pool key.
	/// </summary>
	protected int level;

	protected Transform thisTransform;
	protected ShadowClient[] shadowClients;

	protected float zDepthShadow;
	public BuildingPrefabData buildingPrefabData;

	public bool reUseObject = true;
	
	protected Vector3 targetPos;
	/// <summary>
	/// Cached from the material manager in LoadPrefab; the fade-in and fade-out keep its RGB and
	/// change only alpha.
	/// </summary>
	protected Color currentColor = Color.white;

	protected SoldierBaseObject targetObj;
	protected TileObject buildingObject;
	public TileObject BuildingObject { set { buildingObject = value; } }

	protected bool hasShadow;
	protected bool isFirstInit;
	protected bool finishedLoadPrefab;
	/// <summary>
	/// True while a fade-in started by Fadein is running; OnFinishFadeIn clears it, and SetLevel
	/// resets it.
	/// </summary>
	protected bool isFading;
	protected Texture2D tex;
	protected string texname;

	protected string objName; 

	protected bool isPlayingAnimator;

	protected bool hideShadow;

	protected string prefabName;

	/// <summary>
	/// Multiplier for sprite animator playback rate, kept so later PlayAnimators calls reuse the
	/// last speed.
	/// </summary>
	private float animatorSpeed = 1f;
	/// <summary>
	/// Tracks the last state given to ShowUnit so that ActiveUnit is only called when the state
	/// changes.
	/// </summary>
	protected bool isUnitShow = true;

	/// <summary>
	/// Builds both names from the short name: Init("Cannon") gives prefabName "CannonPrefab" and
	/// buildingName Global.prefabBuilding + "Cannon". It must run before SetLevel, because
	/// LoadPrefab needs thisTransform and the names.
	/// </summary>
	public virtual void Init(string buildingName)
	{
		isUnitShow = true;
		this.prefabName = buildingName + "Prefab"; 

		this.buildingName = Global.prefabBuilding + buildingName;

		thisTransform = transform;
		zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.BUILDING_SHADOW);
	}
	public virtual void UnLoad() 
	{
		// Stops a pending delayed load so it cannot spawn assets after they have been released.
		StopCoroutine("LoadPrefabInBackground");

		if (buildingSprite == null) {
			return;
		}

		ResetAnimators();

		// Takes the material out of the manager before the asset object is destroyed, undoing
		// AddToMaterialManager.
		Manager.materialManager.Remove(buildingSprite.GetComponent<Renderer>().sharedMaterial, true);
		
		if (reUseObject) {
			DestroyImmediate(buildingAssets); 

			buildingAssets = null;
			buildingAssetsTransform = null;
			buildingSprite = null;
		}
		else {
			DestroyImmediate(buildingAssets);
		}

		buildingPrefabData = null;
	}

	public virtual void ResetAnimators()
	{
	}

	public void ShowUnit(bool isShow) {
		// Only a real change of state reaches ActiveUnit, so repeated calls with the same value do
		// nothing.
		if (isUnitShow && !isShow) {
			isUnitShow = false;
			ActiveUnit(false);
		} else if (!isUnitShow && isShow) {
			isUnitShow = true;
			ActiveUnit(true);		
		}
	}

	public virtual void ActiveUnit(bool isActive) {
	}

	public virtual void SetReArmTrapsLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false) {
	}

	public virtual void SetLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false, bool hideShadow = false)
	{
		this.isFading = false;
		this.hideShadow = hideShadow;
		this.isFirstInit = isFirstInit;
		level = buildingLevel;

		// Releases the assets of the previous level before the new level is loaded.
		if (buildingAssets != null) {
			UnLoad();
		}

		// Staggers first-time loads: each one queued adds 0.008 s to the shared delay, so the
		// third building queued waits the starting delay plus 0.016 s.
		if (Global.loadPrefabInBackground && isFirstInit) {
			StartCoroutine("LoadPrefabInBackground", Global.delayBetweenInitPrefab);
			Global.delayBetweenInitPrefab += 0.008f;
		}
		else {
			LoadPrefab();
		}
	}

	public virtual IEnumerator LoadPrefabInBackground(float delaySecond) {
		finishedLoadPrefab = true; 
		yield return new WaitForSeconds(delaySecond);
		LoadPrefab();
	}

	public virtual void LoadPrefab()
	{
		// For level 3 this is buildingName + "/lvl3/atlas0". A missing texture is only logged, and
		// loading goes on with the material's existing texture.
		texname = buildingName + "/lvl" + level + "/atlas0";
		tex = (Texture2D)BundleManager.Load(texname, typeof(Texture2D));

		if (tex == null) {
			Debug.Log(string.Format("Texture is not found {0}", texname));
		}

		// When reUseObject is false nothing is spawned here, so buildingAssets must already
		// reference an object holding BuildingPrefabData.
		if (reUseObject) {
			buildingAssets = MyPoolManager.SpawnPrefab(prefabName, "lvl"+level, buildingName + "/lvl" + level, objectPreload, objectCullAbove, Vector3.zero).gameObject;
		}

		buildingPrefabData = buildingAssets.GetComponent<BuildingPrefabData>();
		buildingSprite = buildingPrefabData.buildingSprite;
		buildingAssetsTransform = buildingAssets.transform;
		buildingAssetsTransform.parent = thisTransform;
		buildingAssetsTransform.localPosition = Vector3.zero;

		// Without a material the method stops after parenting, skipping registration, shader,
		// fade-in, weapon and shadow setup.
		if (buildingSprite.GetComponent<Renderer>().sharedMaterial == null) {
			Debug.LogError("null material " + buildingName);
			return;
		}

		if (tex != null) {
			buildingSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
		}

		// The material is registered before SubInit and before the shader and colour are applied
		// through the manager.
		AddToMaterialManager(buildingSprite.GetComponent<Renderer>().sharedMaterial);
		SubInit();

		Manager.materialManager.SetShader(buildingSprite, MaterialManager.ShaderType.TRANSPARENT);
		currentColor = Manager.materialManager.GetCurrentColor();
		// The object starts fully transparent in the manager's current tint, ready for the fade-in
		// below.
		SpriteManager.SetColor(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0f), true);

		// Any existing weapon is destroyed before SetWeapon creates it again.
		DestroyWeapon();
		SetWeapon();

		SetZdepth();

		// Both branches fade in; only a first-time load with a tile object attached also calls
		// InitAfterLoadBuildingPrefab.
		if (buildingObject != null && isFirstInit) {
			StartCoroutine(Fadein(0.5f, 0));

			buildingObject.InitAfterLoadBuildingPrefab();
		}
		else {
			StartCoroutine(Fadein(0.5f, 0));
		}

		// The shadow list is cached here for later use by HideGround, HideShadow and
		// ShowAllShadow.
		shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();

		if (hideShadow) {
			HideAllShadow();
		}
	}

	public virtual void SubInit()
	{
	}

	public virtual void AddToMaterialManager(Material mat) {
		Manager.materialManager.Add(mat);
	}

	public virtual void GrayScaleOn(int eTime)
	{
		// Tints toward a light blue over 0.25 s and passes eTime through to ChangeColorTo;
		// GrayScaleOff returns to white over the same time.
		buildingPrefabData.ChangeColorTo(new Color(0.13f, 0.74f, 1.0f, 1f), 0.25f, true, eTime, 0.25f);
	}

	public virtual void GrayScaleOff()
	{
		buildingPrefabData.ChangeColorTo(Color.white, 0.25f);
	}

	public virtual void HideAll() {
		if (buildingAssets != null) {
			buildingAssets.SetActive(false);
			HideAllShadow();

			// Only defensive buildings also hide the character placed on them.
			if (buildingObject.IsDefensiveBuilding()) {
				buildingObject.HideCharacterOnBuilding(true);
			}
		}
	}

	public virtual void ShowAll() {
		if (buildingAssets != null) {
			buildingAssets.SetActive(true);
			ShowAllShadow();
		}
	}

	public virtual void HideBuildingAsset() {
		if (buildingAssets != null) {
			buildingAssets.SetActive(false);
			HideShadow();
		}
	}

	public void HideGround() {
		// Removes only the ground-type shadow clients and leaves building shadows in place.
		if (shadowClients != null) {
			foreach (ShadowClient child in shadowClients) {
				if (child.type == ShadowManager.Type.BuildingGround)
				{
					child.Destroy();
				}
			}
		}
	}

	public void HideShadow() {
		if (shadowClients != null) {
			foreach (ShadowClient child in shadowClients) {
				if (child.type == ShadowManager.Type.BuildingShadow)
				{
					child.Destroy();
				}
			}
		}
	}
	
	/// <summary>
	/// Collects the shadow clients again instead of using the cache. Clan-donate clients are
	/// re-enabled rather than destroyed, so they stay visible while everything else is hidden.
	/// </summary>
	public void HideAllShadow() {
		shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
		foreach (ShadowClient child in shadowClients) {
			if (child.isClanDonate) {
				child.OnEnable();
			}
			else {
				child.Destroy();
			}
		}
	}

	/// <summary>
	/// Relies on shadowClients having been filled by LoadPrefab or HideAllShadow.
	/// </summary>
	public void ShowAllShadow() {
		foreach (ShadowClient child in shadowClients) {
			child.OnEnable();
		}
	}

	public virtual IEnumerator Fadein(float fadeoutSeconds, float delaySecond = 0f)
	{
		yield return new WaitForSeconds(delaySecond);

		// If a fade-in is already running, the new call does nothing, so overlapping fades cannot
		// start.
		if (isFading) {
			yield return false;
		} else {
			isFading = true;

			// The colour tween calls OnFinishFadeIn on this object when it ends, which clears
			// isFading.
			SpriteManager.ColorTo(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 1f), fadeoutSeconds, gameObject, "OnFinishFadeIn"); 
		}
	}

	private void OnFinishFadeIn() {
		isFading = false;
	}

	public void Fadeout(float fadeoutSeconds)
	{
		Color spriteColor = buildingSprite.GetComponent<Renderer>().material.color;
		// Switches the sprite to the transparent shader, then tweens the assets to alpha 0 in the
		// current tint.
		Manager.materialManager.SetShader(buildingSprite, MaterialManager.ShaderType.TRANSPARENT);

		SpriteManager.ColorTo(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0f), fadeoutSeconds); 
	}

	public virtual void ShowBuildingAsset() {
		if (buildingAssets != null) {
			buildingAssets.SetActive(true);
			// In edit mode, a building not yet placed is activated but skips the fade-in.
			if (Global.isEditMode && !buildingObject.IsPlacedInEdit()) {
				return;
			}

			StartCoroutine(Fadein(0.5f, 0));
		}
	}

	public virtual void SetZdepth(float offsetY=0.0f) {
	}

	public virtual void ResetZdepth() {
		
	}

	/// <summary>
	/// Sets the speed of every legacy Animation state, stores the multiplier and restarts the
	/// sprite animators with it. For example, speed 2 plays a 12 fps default clip at 24 fps.
	/// </summary>
	public virtual void ChangeAnimationSpeed(float speed) {
		if (buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0) {
			for (int i = 0; i < buildingPrefabData.animations.Length; i++) { 

				foreach (AnimationState state in buildingPrefabData.animations[i]) {
					state.speed = speed;
				}
			}
		}
		
		animatorSpeed = speed;
		PlayAnimators();
	}

	public virtual void StopAllAnimation() {
		// Stops particles, sprite animators and legacy animations in that order; the single-kind
		// Stop methods below each do one of these steps.
		if (buildingPrefabData.particleSystems != null && buildingPrefabData.particleSystems.Length > 0) {
			for (int i = 0; i < buildingPrefabData.particleSystems.Length; i++) { 
				buildingPrefabData.particleSystems[i].Stop();
			}
		}

		if (buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0) {
			for (int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++) { 
				// Clears playAutomatically before stopping the sprite animator.
				buildingPrefabData.spriteAnimators[i].playAutomatically = false;
				buildingPrefabData.spriteAnimators[i].Stop();
			}
		}

		if (buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0) {
			for (int i = 0; i < buildingPrefabData.animations.Length; i++) { 
				buildingPrefabData.animations[i].Stop();
			}
		}
	}

	public virtual void StopParticalSystems() {
		if (buildingPrefabData.particleSystems != null && buildingPrefabData.particleSystems.Length > 0) {
			for (int i = 0; i < buildingPrefabData.particleSystems.Length; i++) { 
				buildingPrefabData.particleSystems[i].Stop();
			}
		}
	}

	public virtual void StopAnimators() {
		if (buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0) {
			for (int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++) { 
				buildingPrefabData.spriteAnimators[i].playAutomatically = false;
				buildingPrefabData.spriteAnimators[i].Stop();
			}

		}
	}

	public virtual void StopAnimations() {
		if (buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0) {
			for (int i = 0; i < buildingPrefabData.animations.Length; i++) { 
				buildingPrefabData.animations[i].Stop();
			}
			
		}
	}

	public virtual void DisableAnimators() {	
		if (buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0) {
			for (int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++) { 
				// Hides the sprite animators by turning off their renderers; they are not stopped.
				// EnableAnimators turns the renderers back on.
				buildingPrefabData.spriteAnimators[i].GetComponent<Renderer>().enabled = false;
			}
		}
	}

	public virtual void PlayAllAnimation() {
		if (buildingPrefabData.particleSystems != null && buildingPrefabData.particleSystems.Length > 0) {
			for (int i = 0; i < buildingPrefabData.particleSystems.Length; i++) { 
				buildingPrefabData.particleSystems[i].Play();
			}
		}

		if (buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0) {
			for (int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++) { 
				// Each animator restarts its default clip from frame 0 at animatorSpeed times the
				// clip's own fps.
				buildingPrefabData.spriteAnimators[i].Play(buildingPrefabData.spriteAnimators[i].DefaultClip, 0, animatorSpeed * buildingPrefabData.spriteAnimators[i].DefaultClip.fps);
			}
		}

		if (buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0) {
			for (int i = 0; i < buildingPrefabData.animations.Length; i++) { 
				buildingPrefabData.animations[i].Play();
			}
		}
	}

	public virtual void PlayParticalSystems() {
		if (buildingPrefabData.particleSystems != null && buildingPrefabData.particleSystems.Length > 0) {
			for (int i = 0; i < buildingPrefabData.particleSystems.Length; i++) { 
				buildingPrefabData.particleSystems[i].Play();
			}
		}
	}

	public virtual void PlayAnimators() {		
		if (buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0) {
			for (int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++) { 
				buildingPrefabData.spriteAnimators[i].playAutomatically = false;
				buildingPrefabData.spriteAnimators[i].Play(buildingPrefabData.spriteAnimators[i].DefaultClip, 0, animatorSpeed * buildingPrefabData.spriteAnimators[i].DefaultClip.fps);
			}
		}
	}

	public virtual void PlayAnimations() {
		if (buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0) {
			for (int i = 0; i < buildingPrefabData.animations.Length; i++) { 
				// Unlike PlayAllAnimation, this skips null entries in the animation array.
				if (buildingPrefabData.animations[i] != null) {
					buildingPrefabData.animations[i].Play();
				} 
			}
		}
	}

	/// <summary>
	/// Returns true as soon as any non-null animation is playing; a null or empty array gives
	/// false.
	/// </summary>
	public virtual bool IsPlayAnimations() {
		bool isPlaying = false;
		
		if (buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0) {
			for (int i = 0; i < buildingPrefabData.animations.Length; i++) { 
				if (buildingPrefabData.animations[i] != null && buildingPrefabData.animations[i].isPlaying) {				
					isPlaying = true;
					break;
				} 
			}
		}
		
		return isPlaying;
	}

	public virtual void EnableAnimators() {
		if (buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0) {
			for (int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++) { 
				buildingPrefabData.spriteAnimators[i].GetComponent<Renderer>().enabled = true;
			}
		}
	}

	public virtual void SetWeapon(bool isForce = false) {
	}

	public virtual void DestroyWeapon() {
	}	

	public virtual void SetBulletProperties(TileObject bObject, float attackSpeed, float hitDamage, int dType, float dRadius, int pTarget, 
		float pBonus, bool mortalBullet=false) 
	{
	}

	public virtual void ChangeHitDamage(float hitDamage) {
	}

	public virtual void SetNewTarget(SoldierBaseObject targetObj)
	{
	}

	public virtual void SetReplayTarget(BattleUnit bUnit) {
	}

	public virtual void SetNewTargetPos(Vector3 location) {
	}

	public virtual void FireWithoutRotate(SoldierBaseObject targetObj)
	{
	}

	public virtual void FireWithoutRotateReplay(BattleUnit bUnit) {
	}

	/// <summary>
	/// The base building does not rotate, so it reports zero rotation time.
	/// </summary>
	public virtual float GetRotateTime()
	{
		return 0;
	}

	public virtual void StopFightEvent() {
	}

	public virtual void StopAttackEvent() {
	}

	public void PlaySound(string action) {
		// Sound playback goes through the tile object, so BuildingObject must be set first.
		buildingObject.PlaySound(action);
	}

	public virtual AnimationCurve GetBulletCurve() {
		return null;
	}

	public virtual void SetResource(int resourceValue, bool playAnimation = true)
	{

	}

	public virtual void EmitResource(int size)
	{

	}

	public virtual void SubAnimateScale(Vector3 maxScale, float animateSeconds, Hashtable optional) {
		
	}
}
