/*
 * Tracks materials in four reference-counted registries and keeps their shader and tint in step
 * with a current shader mode and colour. Init must run before any Add call, because the shaders
 * assigned there are looked up in Init. Adding a material already in a registry only raises its
 * count. A new material gets its shader and colour set, then is stored. SetColor and ChangeShader
 * later push changes to chosen registries, and Remove gives back one reference per registry,
 * unloading the texture when the last reference goes.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialManager : MonoBehaviour {

	/// <summary>
	/// Each entry pairs a material with a count. SetColor updates every list but the
	/// unchange-colour one, and ChangeShader swaps shaders only in listMaterials and
	/// listUnitsMaterials.
	/// </summary>
	private List<GameMaterial> listMaterials = new List<GameMaterial>();
	private List<GameMaterial> listUnitsMaterials = new List<GameMaterial>();
	private List<GameMaterial> listUnchangeShaderMaterials = new List<GameMaterial>();
	private List<GameMaterial> listUnchangeColorMaterials = new List<GameMaterial>();
	
	private Shader shaderTransparent, shaderTransparentCutout, shaderAlphaOverlay;
	
	private Material tmpMaterial = null;
	private Material oldUnitMaterial;
	private int tmpUnitType = -1;

	/// <summary>
	/// Scratch field reused by SetShader and SetUnitShader, so it holds whatever the last call
	/// found.
	/// </summary>
	private Component objRenderer;

	/// <summary>
	/// Read by Add and GetCurrentShader and written at the end of ChangeShader, so new materials
	/// pick up the mode last chosen.
	/// </summary>
	private ShaderType currentType;
	
	private Color currentColor;
	
	public enum ShaderType{
		TRANSPARENT = 0,
		TRANSPARENT_CUTOUT,
		ALPHA_OVERLAY,
	}
	
	/// <summary>
	/// Shader.Find returns null for shaders not included in the build, and those nulls would then
	/// be assigned by every Add call.
	/// </summary>
	public void Init(){
		tmpMaterial = null;
		tmpUnitType = -1;
		shaderTransparent = Shader.Find("Custom/BlendVertexColorAlpha");
		shaderTransparentCutout = Shader.Find("Custom/CutoutVertexColorAlphaV2");
		shaderAlphaOverlay = Shader.Find("Custom/BlendVertexColorAlpha - Overlay");
		
		currentType = ShaderType.TRANSPARENT;
		currentColor = Color.white;
	}

	/// <summary>
	/// Clearing only drops references; textures and material settings are left as they are.
	/// </summary>
	void OnDestroy(){
		listMaterials.Clear();
		listUnitsMaterials.Clear();
		listUnchangeShaderMaterials.Clear();
		listUnchangeColorMaterials.Clear();
	}

	/// <summary>
	/// Entries are matched by reference. A match only raises the count and skips setup. New
	/// materials get _UseShaderColor -1, and SetColor never visits this list, so they keep their
	/// own colour.
	/// </summary>
	public void AddToUnchangeColorList(Material mat, bool setShader = true)
	{
		int count = listUnchangeColorMaterials.Count;
		for (int i=0;i<count;i++)
		{
			if (mat == listUnchangeColorMaterials[i].mat)
			{
				listUnchangeColorMaterials[i].count++;
				return;
			}
		}

		if (setShader)
		{
			mat.shader = shaderTransparent;
			mat.SetFloat("_UseShaderColor", -1);
		}
		listUnchangeColorMaterials.Add(new GameMaterial(mat, true));
	}

	/// <summary>
	/// With setShader false the material still gets the transparent shader but no tint. Any
	/// exception is swallowed, so a failing material may end up neither fully set up nor
	/// registered.
	/// </summary>
	public void AddToUnitsList(Material mat, bool setShader = true, bool changeShaderOnCameraSizeChange = true)
	{
		try{
			int count = listUnitsMaterials.Count;
			for (int i=0;i<count;i++)
			{
				if (mat == listUnitsMaterials[i].mat)
				{
					listUnitsMaterials[i].count++;
					return;
				}
			}
			
			if (setShader)
			{
				mat.shader = GetCurrentShader();
				mat.SetFloat("_UseShaderColor", 1);
				mat.SetColor("_Color", currentColor);
			}
			else
			{
				mat.shader = shaderTransparent;
			}
			listUnitsMaterials.Add(new GameMaterial(mat,changeShaderOnCameraSizeChange));
		}catch (System.Exception){}
	}
	
	/// <summary>
	/// False stores the material in listMaterials with the current mode's shader. True stores it in
	/// a list whose shader stays transparent but which is still tinted by SetColor.
	/// </summary>
	public void Add(Material mat, bool addToUnchangeList = false){
		if (!addToUnchangeList)
		{
			int count = listMaterials.Count;
			for (int i=0;i<count;i++)
			{
				if (mat == listMaterials[i].mat)
				{
					listMaterials[i].count++;
					return;
				}
			}
			
			mat.SetFloat("_UseShaderColor", 1);
			mat.SetColor("_Color", currentColor);
			// There is no ALPHA_OVERLAY case, so in that mode the material keeps whatever shader
			// it had.
			switch(currentType)
			{
			case ShaderType.TRANSPARENT:
				mat.shader = shaderTransparent;
				break;
			
			case ShaderType.TRANSPARENT_CUTOUT:
				mat.shader = shaderTransparentCutout;
				break;
			}
			listMaterials.Add(new GameMaterial(mat, true));
		}
		else
		{
			int count = listUnchangeShaderMaterials.Count;
			for (int i=0;i<count;i++)
			{
				if (mat == listUnchangeShaderMaterials[i].mat)
				{
					listUnchangeShaderMaterials[i].count++;
					return;
				}
			}
			
			mat.shader = shaderTransparent;
			mat.SetFloat("_UseShaderColor", 1);
			mat.SetColor("_Color", currentColor);
			listUnchangeShaderMaterials.Add(new GameMaterial(mat, true));
		}
	}

	/// <summary>
	/// Unit materials added with setShader false also get _UseShaderColor 1 here, which turns on
	/// their tint.
	/// </summary>
	public void SetColor(Color color)
	{
		if (currentColor == color){
			return;
		}
		
		currentColor = color;
		int count = listMaterials.Count;
		for (int i=0;i<count;i++){
			listMaterials[i].mat.SetColor("_Color", color);
		}
		
		count = listUnchangeShaderMaterials.Count;
		for (int i=0;i<count;i++){
			listUnchangeShaderMaterials[i].mat.SetFloat("_UseShaderColor", 1);
			listUnchangeShaderMaterials[i].mat.SetColor("_Color", color);
		}

		count = listUnitsMaterials.Count;
		for (int i=0;i<count;i++)
		{
			listUnitsMaterials[i].mat.SetFloat("_UseShaderColor", 1);
			listUnitsMaterials[i].mat.SetColor("_Color", color);
		}
	}

	public Color GetCurrentColor(){
		return currentColor;
	}

	/// <summary>
	/// The shader is changed on sharedMaterial, so every renderer using that material changes with
	/// it. Neither the registries nor currentType are consulted or updated.
	/// </summary>
	public void SetShader(BuildingSprite obj, ShaderType type){
		if (obj == null) return;
		if (obj.GetComponent<Renderer>() == null){
			return;
		}
		switch(type)
		{
		case ShaderType.TRANSPARENT:
			obj.GetComponent<Renderer>().sharedMaterial.shader = shaderTransparent;
			break;
		
		case ShaderType.TRANSPARENT_CUTOUT:
			obj.GetComponent<Renderer>().sharedMaterial.shader = shaderTransparentCutout;
			break;
		
		case ShaderType.ALPHA_OVERLAY:
			obj.GetComponent<Renderer>().sharedMaterial.shader = shaderAlphaOverlay;
			break;
		}
	}

	public void SetShader(GameObject obj, ShaderType type)
	{
		try
		{
			if (obj == null)
				return;
			// GetComponentInChildren also checks obj itself. Errors are logged rather than thrown.
			objRenderer = obj.GetComponentInChildren<BuildingSprite>();
			if (objRenderer == null)
				return;
			if (objRenderer.GetComponent<Renderer>() == null)
			{
				return;
			}
			switch (type)
			{
			case ShaderType.TRANSPARENT:
				objRenderer.GetComponent<Renderer>().sharedMaterial.shader = shaderTransparent;
				break;
			
			case ShaderType.TRANSPARENT_CUTOUT:
				objRenderer.GetComponent<Renderer>().sharedMaterial.shader = shaderTransparentCutout;
				break;
			
			case ShaderType.ALPHA_OVERLAY:
				objRenderer.GetComponent<Renderer>().sharedMaterial.shader = shaderAlphaOverlay;
				break;
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError("MaterialManager SetShader " + e.ToString());
		}
    }
	
	/// <summary>
	/// Only the transparent and cutout cases act; ALPHA_OVERLAY and all exceptions leave the
	/// material untouched without notice.
	/// </summary>
	public void SetUnitShader(GameObject obj, ShaderType type){
		try{
			if (obj.GetComponentInChildren<tk2dBaseSprite>() == null)
				return;
			objRenderer = obj.GetComponentInChildren<tk2dBaseSprite>().GetComponent<Renderer>();
			if (objRenderer.GetComponent<Renderer>() == null)
			{
				return;
			}
			if (objRenderer.GetComponent<Renderer>().sharedMaterial == null)
			{
				return;
			}
			switch (type)
			{
			case ShaderType.TRANSPARENT:
				obj.GetComponentInChildren<tk2dBaseSprite>().GetComponent<Renderer>().sharedMaterial.shader = shaderTransparent;
				break;
			
			case ShaderType.TRANSPARENT_CUTOUT:
				obj.GetComponentInChildren<tk2dBaseSprite>().GetComponent<Renderer>().sharedMaterial.shader = shaderTransparentCutout;
				break;
			}
		}
		catch (System.Exception)
		{
		
		}
    }

	/// <summary>
	/// ALPHA_OVERLAY falls through to the transparent shader.
	/// </summary>
	public Shader GetCurrentShader()
	{
		switch(currentType)
		{
		case ShaderType.TRANSPARENT:
			return shaderTransparent;
		
		case ShaderType.TRANSPARENT_CUTOUT:
			return shaderTransparentCutout;
		}

		return shaderTransparent;
	}

	public Shader GetTransparentShader()
	{
		return shaderTransparent;
	}
	
	/// <summary>
	/// Each of the four lists is searched, and one reference is given back in every list that holds
	/// the material. A material added twice through Add and once through AddToUnitsList ends with
	/// count 1 in listMaterials and no unit entry.
	/// </summary>
	public void Remove(Material mat, bool unloadTexture = true){
		try{
			int index = -1;
			int count = listMaterials.Count;
			for (int i=0;i<count;i++)
			{
				if (mat == listMaterials[i].mat){
					index = i;
				}
			}
			
			if (index != -1){
				UnloadTexture(listMaterials, index, unloadTexture);
			}
			
			index = -1;
			count = listUnchangeShaderMaterials.Count;
			for (int i=0;i<count;i++)
			{
				if (mat == listUnchangeShaderMaterials[i].mat){
					index = i;
				}
			}
			
			if (index != -1){
				UnloadTexture(listUnchangeShaderMaterials, index, unloadTexture);
			}

			index = -1;
			count = listUnchangeColorMaterials.Count;
			for (int i=0;i<count;i++){
				if (mat == listUnchangeColorMaterials[i].mat){
					index = i;
				}
			}
			
			if (index != -1){
				UnloadTexture(listUnchangeColorMaterials, index, unloadTexture);
			}

			index = -1;
			count = listUnitsMaterials.Count;
			for (int i=0;i<count;i++){
				if (mat == listUnitsMaterials[i].mat){
					index = i;
				}
			}
			
			if (index != -1){
				UnloadTexture(listUnitsMaterials, index, unloadTexture);
			}
		}catch (System.Exception e)
		{
			Debug.LogError("MaterialManager setunitblend " + e.ToString());
		}
	}
	
	/// <summary>
	/// A count of 1 means this is the last reference, so the entry is removed and the main texture
	/// is optionally unloaded and cleared. Higher counts are only decremented.
	/// </summary>
	private void UnloadTexture(List<GameMaterial> list, int index, bool unloadTexture = true){
		if (list[index].count == 1){
			if (unloadTexture && list[index].mat.HasProperty("_MainTex")){
				Resources.UnloadAsset(list[index].mat.GetTexture("_MainTex"));
				list[index].mat.mainTexture = null;
			}
			list.RemoveAt(index);
		}else{
			list[index].count--;
		}
	}
	
	/// <summary>
	/// In edit mode nothing happens, and currentType is not updated either. Swaps happen only when
	/// the mode changes or forceChange is set, and entries flagged off keep their shader.
	/// ALPHA_OVERLAY swaps nothing but is still recorded.
	/// </summary>
	public void ChangeShader(ShaderType type, bool forceChange = false){
		if (Global.isEditMode)
		{
			return;
		}
		int count;
		count = listMaterials.Count;
		switch(type){
		case ShaderType.TRANSPARENT:
			if (currentType != type || forceChange){
				for (int i=0;i<count;i++){
                    if(listMaterials[i].changeShaderOnCameraSizeChange)
					    listMaterials[i].mat.shader = shaderTransparent;
				}

				count = listUnitsMaterials.Count;
				for (int i=0;i<count;i++)
				{
					if(listUnitsMaterials[i].changeShaderOnCameraSizeChange)
						listUnitsMaterials[i].mat.shader = shaderTransparent;
				}
			}
			break;
		
		case ShaderType.TRANSPARENT_CUTOUT:
			if (currentType != type || forceChange){
				for (int i=0;i<count;i++){
					if(listMaterials[i].changeShaderOnCameraSizeChange)
						listMaterials[i].mat.shader = shaderTransparentCutout;
				}

				count = listUnitsMaterials.Count;
				for (int i=0;i<count;i++)
				{
					if(listUnitsMaterials[i].changeShaderOnCameraSizeChange)
						listUnitsMaterials[i].mat.shader = shaderTransparentCutout;
				}
			}
			break;
		}
		// Set after the swaps so the checks above compare against the previous mode.
		currentType = type;
	}
}
