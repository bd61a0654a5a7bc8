/*
 * Switches NGUI sprites between their atlases and gray copies using static lists that apply across
 * the whole program. Entry i of oldAtlasList is paired with entry i of grayScaleAtlasList and
 * grayScaleMaterialList. A copy is made the first time an atlas is grayed: the atlas, or its
 * replacement, and its material are instantiated, and the material gets the "RGB -> Grey
 * Texture/Alpha Blended" shader. SetNormal maps copies back to their originals. Destroy releases
 * the copies' textures, which are refilled from the originals on the next lookup, and DestroyAll
 * forgets every pair.
 */
using UnityEngine;
using System.Collections.Generic;

public class GrayScaleNGUI : MonoBehaviour {
	/// <summary>
	/// Scratch array reused by SetGrayScale and SetNormal.
	/// </summary>
	private static Component[] components;
	
	/// <summary>
	/// Holds the originals, at the same index as their copies in the two lists below.
	/// </summary>
	private static List<UIAtlas> oldAtlasList = new List<UIAtlas>();
	private static List<UIAtlas> grayScaleAtlasList =new List<UIAtlas>();
    private static List<Material> grayScaleMaterialList = new List<Material>();

	/// <summary>
	/// Each copy's texture is unloaded and set to null, but the copies stay in the lists; a later
	/// lookup puts the original's texture back.
	/// </summary>
	public static void Destroy(){
		if (grayScaleAtlasList != null) {
			for (int i = 0; i < grayScaleAtlasList.Count; i++) {
				if(grayScaleAtlasList[i].spriteMaterial != null && grayScaleAtlasList[i].spriteMaterial.mainTexture != null){
                    Resources.UnloadAsset(grayScaleAtlasList[i].spriteMaterial.mainTexture);
					grayScaleAtlasList[i].spriteMaterial.mainTexture = null;
				}
			}
		}
	}

    /// <summary>
    /// Only empties the lists and destroys none of the copies, so the next graying creates new
    /// ones.
    /// </summary>
    public static void DestroyAll()
    {
        oldAtlasList.Clear();
        grayScaleAtlasList.Clear();

        if (grayScaleMaterialList != null)
        {
            grayScaleMaterialList.Clear();
        }
    }

	/// <summary>
	/// With includeChildren false, only obj's own UISprite is changed; if it has none, nothing
	/// happens.
	/// </summary>
	public static void SetGrayScale(GameObject obj, bool includeChildren=true){
		if (includeChildren) {
			components = obj.GetComponentsInChildren<UISprite> ();
			foreach(UISprite sprite in components){
				
				// Atlases with a replacement go through the variant that builds the copy from that
				// replacement.
				if(sprite.atlas.replacement != null){
					sprite.atlas = GetGrayScaleAtlasReference(sprite.atlas);
				}else{
					sprite.atlas = GetGrayScaleAtlas(sprite.atlas);
				}
				// Marked dirty so NGUI rebuilds the sprite with the new atlas.
				sprite.SetDirty();
			}
		} else {
			UISprite sprite = obj.GetComponent<UISprite>();
			if(sprite != null){
				if(sprite.atlas.replacement != null){
					sprite.atlas = GetGrayScaleAtlasReference(sprite.atlas);
				}else{
					sprite.atlas = GetGrayScaleAtlas(sprite.atlas);
				}
				sprite.SetDirty();
			}
		}//end if else
	}//end func
	
	/// <summary>
	/// An original returns its paired copy, and a copy is returned as it is, so graying twice
	/// creates nothing new. Otherwise a copy of the replacement is made, listed under the original
	/// atlas.
	/// </summary>
	private static UIAtlas GetGrayScaleAtlasReference (UIAtlas atlas) {
		for(int i=0; i<oldAtlasList.Count; i++){
			if(atlas == oldAtlasList[i]){
				if(grayScaleAtlasList[i].spriteMaterial.mainTexture == null) {
					grayScaleAtlasList[i].spriteMaterial.mainTexture =  oldAtlasList[i].spriteMaterial.mainTexture;
				}
				return grayScaleAtlasList[i];
			}
		}
		for(int i=0; i<grayScaleAtlasList.Count; i++){
			if(atlas == grayScaleAtlasList[i]){
				if(grayScaleAtlasList[i].spriteMaterial.mainTexture == null) {
					grayScaleAtlasList[i].spriteMaterial.mainTexture =  oldAtlasList[i].spriteMaterial.mainTexture;
				}
				return grayScaleAtlasList[i];
			}
		}
		
		oldAtlasList.Add(atlas);
		UIAtlas grayScaleAtlas = (UIAtlas)Object.Instantiate(atlas.replacement);
		Material grayScaleMaterial = (Material)Object.Instantiate(atlas.replacement.spriteMaterial);
		grayScaleMaterial.shader = Shader.Find("RGB -> Grey Texture/Alpha Blended");
		grayScaleAtlas.spriteMaterial = grayScaleMaterial;
		grayScaleAtlasList.Add(grayScaleAtlas);
        grayScaleMaterialList.Add(grayScaleMaterial);
		return grayScaleAtlas;
	}//end func
	
	/// <summary>
	/// Same lookups as GetGrayScaleAtlasReference, but the new copy is made from the atlas itself.
	/// </summary>
	private static UIAtlas GetGrayScaleAtlas (UIAtlas atlas) {
		for(int i=0; i<oldAtlasList.Count; i++){
			if(atlas == oldAtlasList[i]){
				if(grayScaleAtlasList[i].spriteMaterial.mainTexture == null) {
					grayScaleAtlasList[i].spriteMaterial.mainTexture =  oldAtlasList[i].spriteMaterial.mainTexture;
				}
				return grayScaleAtlasList[i];
			}
		}
		for(int i=0; i<grayScaleAtlasList.Count; i++){
			if(atlas == grayScaleAtlasList[i]){
				if(grayScaleAtlasList[i].spriteMaterial.mainTexture == null) {
					grayScaleAtlasList[i].spriteMaterial.mainTexture =  oldAtlasList[i].spriteMaterial.mainTexture;
				}
				return grayScaleAtlasList[i];
			}
		}
		
		oldAtlasList.Add(atlas);
		Material grayScaleMaterial = (Material)Object.Instantiate(atlas.spriteMaterial);
		grayScaleMaterial.shader = Shader.Find("RGB -> Grey Texture/Alpha Blended");
		UIAtlas grayScaleAtlas = (UIAtlas)Object.Instantiate(atlas);
		grayScaleAtlas.spriteMaterial = grayScaleMaterial;
		grayScaleAtlasList.Add(grayScaleAtlas);
        grayScaleMaterialList.Add(grayScaleMaterial);
		return grayScaleAtlas;
	}//end func
		
	public static void SetNormal(GameObject obj, bool includeChildren=true){
		if (includeChildren) {
			components = obj.GetComponentsInChildren<UISprite> ();
			foreach(UISprite sprite in components){
				
				if(sprite.atlas.replacement != null){
					sprite.atlas = GetNormalAtlasReference(sprite.atlas);
				}else{
					sprite.atlas = GetNormalAtlas(sprite.atlas);
				}
				sprite.SetDirty();
			}
		} else {
			UISprite sprite = obj.GetComponent<UISprite>();
			if(sprite != null){
				if(sprite.atlas.replacement != null){
					sprite.atlas = GetNormalAtlasReference(sprite.atlas);
				}else{
					sprite.atlas = GetNormalAtlas(sprite.atlas);
				}
				sprite.SetDirty();
			}
		}//end if else
	}//end func
	
	/// <summary>
	/// Only listed copies map back to their originals; any other atlas is returned unchanged, so
	/// SetNormal on sprites that were never grayed does nothing to them.
	/// </summary>
	private static UIAtlas GetNormalAtlasReference(UIAtlas atlas){
		for(int i=0; i<grayScaleAtlasList.Count; i++){
			if(atlas == grayScaleAtlasList[i]){
				return oldAtlasList[i];
			}
		}
		return atlas;
	}//end func
	
	private static UIAtlas GetNormalAtlas(UIAtlas atlas){				
		for(int i=0; i<grayScaleAtlasList.Count; i++){
			if(atlas == grayScaleAtlasList[i]){
				return oldAtlasList[i];
			}
		}
		return atlas;
	}//end func
	
}
