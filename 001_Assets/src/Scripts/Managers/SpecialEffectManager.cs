/*
 * Temporarily turns renderers gray. GrayScaleGroupOn gives each renderer a grayscale material,
 * cached per main texture so renderers using the same texture share one. It records each
 * renderer's previous material and an expiry time, and tweens saturation down. LateUpdate puts the
 * grayscale material back if something replaced it, then restores renderers whose time has passed.
 * When nothing is tracked, the cached materials are dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialEffectManager : Singleton<SpecialEffectManager>
{
	public List<Material> grayScaleMatList = new List<Material>();
	private Material grayScaleMat;
	
	public List<GrayScaleClientInfo> objectRenderersList = new List<GrayScaleClientInfo>();
	
	private bool startGrayScaleGroup = false;
	private bool isGrayScaleGroup = false;
	private float duration = 0.5f;
	
	private float animateSecond = 0.5f;
	private GrayScaleClientInfo grayScaleClientInfo;

	private BuildingPrefabData obj;
	
	public void GrayScaleGroupOn(Renderer[] renderers, float animateSecond, float duration)
	{
		// TurnToGrayScale reads the stored animateSecond for the tween length of entries added by
		// this call.
		this.duration 	= duration;
		this.animateSecond = animateSecond;
		
		for (int i = 0; i < renderers.Length; i++) {
			if (renderers[i] != null) {
				renderers[i].material = GetGrayScaleMaterial(renderers[i], duration);
			}
		}
		startGrayScaleGroup = true;
	}
	
	public void UnloadExpiredTween(bool isForce = false)
	{
		if (isForce) {
			// A forced unload restores every entry that still has a renderer, whatever its expiry.
			for (int i = objectRenderersList.Count - 1; i >= 0; i--) {
				if (objectRenderersList[i].renderer != null) {
					objectRenderersList[i].renderer.material = objectRenderersList[i].oldMaterial;
					objectRenderersList.RemoveAt(i);
				}
			}
			
			objectRenderersList.Clear();
		} else {
			for (int i = objectRenderersList.Count - 1; i >= 0; i--) {
				// Example: duration 2 at Time.time 10 gives timeToFinish 12, so from time 12 the
				// old material is put back.
				if (objectRenderersList[i].timeToFinish <= Time.time) {
					if (objectRenderersList[i].renderer != null) {
						objectRenderersList[i].renderer.material = objectRenderersList[i].oldMaterial;
						objectRenderersList.RemoveAt(i);
					}
				}
			}
		}
		
		// With nothing tracked, the cached materials are discarded, so a later call builds new
		// ones.
		if (objectRenderersList.Count <= 0) {
			grayScaleMat = null;
			int count = grayScaleMatList.Count;
			for(int i = 0;i < count; i++){
				grayScaleMatList[i] = null;
			}
			grayScaleMatList.Clear();
			isGrayScaleGroup = false;
		}
	}
	
	private void LateUpdate()
	{
		int count = objectRenderersList.Count;
		for (int i = 0; i < count; i++) {
			if (objectRenderersList[i].renderer != null) {
				// If another material was assigned, the renderer's instance material is destroyed
				// before the grayscale one is set again.
				if (objectRenderersList[i].renderer.sharedMaterial != objectRenderersList[i].grayScaleMaterial) {
					Destroy(objectRenderersList[i].renderer.material);
					
					objectRenderersList[i].renderer.material = objectRenderersList[i].grayScaleMaterial;
				}
			}
		}
		
		UnloadExpiredTween(false);
	}
	
	private Material GetGrayScaleMaterial(Renderer renderer, float duration)
	{
		int count = grayScaleMatList.Count;
		for (int i = 0; i < count; i++) {
			if (grayScaleMatList[i] != null && grayScaleMatList
                [i].mainTexture == renderer.sharedMaterial.mainTexture) {
				
				AddToObjectRendererList(renderer, grayScaleMatList[i], duration);
				
				return grayScaleMatList [i];
			}
		}
		
		// No cached match: a new HSV shader material is made for this texture and cached.
		grayScaleMat = new Material(Shader.Find("EasySprite2D/HSV_EasyS2D"));
		grayScaleMat.mainTexture = renderer.sharedMaterial.mainTexture;
        grayScaleMatList.Add(grayScaleMat);
		
		AddToObjectRendererList(renderer, grayScaleMat, duration);
		
		return grayScaleMat;
	}
	
	private void AddToObjectRendererList(Renderer renderer, Material grayScaleMat, float duration)
	{
		bool exist = false;
		for (int i = 0; i < objectRenderersList.Count; i++) {
			// A renderer that is already tracked only has its expiry moved to now plus duration.
			// Its first recorded material is kept, so restoring still returns the original.
			if (objectRenderersList[i].renderer == renderer) {
				grayScaleClientInfo = objectRenderersList[i];
				grayScaleClientInfo.timeToFinish = Time.time + duration;
				objectRenderersList[i] = grayScaleClientInfo;
				exist = true;
			}
		}
		
		if (!exist) {
			grayScaleClientInfo = new GrayScaleClientInfo();
			grayScaleClientInfo.grayScaleMaterial = grayScaleMat;
			grayScaleClientInfo.oldMaterial = renderer.sharedMaterial;
			grayScaleClientInfo.renderer = renderer;
			grayScaleClientInfo.timeToFinish = Time.time + duration;
			grayScaleClientInfo.isTurningToGrayScale = true;
			
			objectRenderersList.Add(grayScaleClientInfo);
			TurnToGrayScale(renderer, grayScaleMat);
		}
	}
	
	private void TurnToGrayScale(Renderer renderer, Material grayScaleMat)
	{
		// The tween writes _Sat on the shared material, so every renderer using it fades from 1 to
		// 0 together.
		grayScaleMat.SetFloat("_Alpha", 0);
		
		LeanTween.value(renderer.gameObject, (float value)=>{
			grayScaleMat.SetFloat("_Sat", value);
		}, 1, 0, animateSecond).setUseEstimatedTime(true);
	}
	
	private void OnDisable()
	{
		// On disable only expired entries are restored; unexpired ones stay gray.
		UnloadExpiredTween(false);
	}
}
