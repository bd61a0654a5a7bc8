/*
 * Swaps the renderer materials of tk2d sprites, and optionally their children, between the
 * originals and gray copies. Each copy is made once per original and cached in two static lists
 * that share indices. SetNormal looks up the reverse direction, so grayed sprites get their
 * original material back, and Destroy empties the cache.
 */
using UnityEngine;
using System.Collections.Generic;

public class GrayScale2dSprite : MonoBehaviour {

    static Component[] components;

    /// <summary>
    /// materialList[i] is the original and grayScaleMaterialList[i] is its gray copy. The two lists
    /// must grow and clear together.
    /// </summary>
    static List<Material> materialList = new List<Material>();
    static List<Material> grayScaleMaterialList = new List<Material>();

    public static void Destroy()
	{
        materialList.Clear();
        grayScaleMaterialList.Clear();
    }

	public static void SetGrayScale(GameObject obj, bool includeChildren = true)
	{
		if (includeChildren) 
		{
			// GetComponentsInChildren includes obj itself and skips inactive children.
			components = obj.GetComponentsInChildren<tk2dSprite>();
			
			foreach(tk2dSprite sprite in components)
			{
				sprite.gameObject.GetComponent<Renderer>().material = GetGrayScaleMaterial(sprite.CurrentSprite.material);
			}
			
			components = obj.GetComponentsInChildren<tk2dAnimatedSprite>();
			
			foreach(tk2dAnimatedSprite animatedSprite in components)
			{
				animatedSprite.gameObject.GetComponent<Renderer>().material = GetGrayScaleMaterial(animatedSprite.CurrentSprite.material);
			}
		} 
		else 
		{
			tk2dSprite sprite = obj.GetComponent<tk2dSprite>();
			if(sprite != null) 
			{
				sprite.gameObject.GetComponent<Renderer>().material = GetGrayScaleMaterial(sprite.CurrentSprite.material);
			}
			
			tk2dAnimatedSprite animatedSprite = obj.GetComponent<tk2dAnimatedSprite>();
			if(animatedSprite != null) 
			{
				animatedSprite.gameObject.GetComponent<Renderer>().material = GetGrayScaleMaterial(animatedSprite.CurrentSprite.material);
			}
		}
	}

    static Material GetGrayScaleMaterial(Material mat)
    {
        // The first request for a material instantiates a copy and swaps its shader by name. Later
        // requests for the same material return that cached copy.
        for (int i = 0; i < materialList.Count; i++)
        {
            if (mat == materialList[i])
            {
                return grayScaleMaterialList[i];
            }
        }

        materialList.Add(mat);
        Material grayScaleMat = Instantiate(mat) as Material;
        grayScaleMat.shader = Shader.Find("RGB -> Grey Texture/Alpha Blended");
        grayScaleMaterialList.Add(grayScaleMat);
        return grayScaleMat;
    }

	public static void SetNormal(GameObject obj, bool includeChildren = true)
	{
		if (includeChildren) 
		{
			components = obj.GetComponentsInChildren<tk2dSprite>();
			
			foreach(tk2dSprite sprite in components)
			{
				sprite.gameObject.GetComponent<Renderer>().material = GetNormalMaterial(sprite.CurrentSprite.material);
			}
			
			components = obj.GetComponentsInChildren<tk2dAnimatedSprite>();
			
			foreach(tk2dAnimatedSprite animatedSprite in components)
			{
				animatedSprite.gameObject.GetComponent<Renderer>().material = GetNormalMaterial(animatedSprite.CurrentSprite.material);
			}
		} 
		else 
		{
			tk2dSprite sprite = obj.GetComponent<tk2dSprite>();
			if(sprite != null) 
			{
				sprite.gameObject.GetComponent<Renderer>().material = GetNormalMaterial(sprite.CurrentSprite.material);
			}
			
			tk2dAnimatedSprite animatedSprite = obj.GetComponent<tk2dAnimatedSprite>();
			if(animatedSprite != null) 
			{
				animatedSprite.gameObject.GetComponent<Renderer>().material = GetNormalMaterial(animatedSprite.CurrentSprite.material);
			}
		}
	}

    static Material GetNormalMaterial(Material mat)
    {
        // A material that is not a cached gray copy comes back unchanged. Restoring a sprite that
        // was never grayed leaves its material as it was.
        for (int i = 0; i < grayScaleMaterialList.Count; i++)
        {
            if (mat == grayScaleMaterialList[i])
            {
                return materialList[i];
            }
        }

        return mat;
    }
}
