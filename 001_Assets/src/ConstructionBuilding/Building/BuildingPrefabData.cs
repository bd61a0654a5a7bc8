/*
 * Tints every tk2d sprite and alpha animator under a building: Init caches those child components
 * once, and ChangeColorTo then tweens all of them from the last reached color to a new one. An
 * optional countdown afterwards tweens the building back to white, run by a coroutine that shares
 * the freezeDuration field with ChangeColorTo. Init must run before any color call, since the
 * color loops read only the arrays it fills.
 */
using UnityEngine;
using System.Collections;

public class BuildingPrefabData : MyMonoBehaviour
{
	public BuildingSprite buildingSprite;
	public tk2dSprite spriteImage;
	public ParticleSystem[] particleSystems;
	public tk2dSpriteAnimator[] spriteAnimators;
	public Animation[] animations;
	
	public Renderer spriteRenderer;
	public Renderer[] spriteRenderers;
	
	public tk2dAlphaAnimator[] alphaAnimators;
	public tk2dSprite[] spriteImages;

	private bool changedColor;
	private float freezeDuration;
	private Color currentColor = Color.white;
	
	public void Init()
	{
		buildingSprite = gameObject.GetComponentInChildren<BuildingSprite>();
		spriteImage = gameObject.GetComponentInChildren<tk2dSprite>();
		particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
		spriteAnimators = gameObject.GetComponentsInChildren<tk2dSpriteAnimator>();
		animations = gameObject.GetComponentsInChildren<Animation>();
		
		if (buildingSprite != null)
		{
			spriteRenderer = buildingSprite.gameObject.GetComponent<Renderer>();
		}
		spriteRenderers = gameObject.GetComponentsInChildren<Renderer>();

		alphaAnimators = gameObject.GetComponentsInChildren<tk2dAlphaAnimator>();
		spriteImages = gameObject.GetComponentsInChildren<tk2dSprite>();
	}

	public void ChangeColorTo(Color color, float duration = 0 , bool  setOldColor = true, int changeBackTime = 0, float changeBackDuration = 0)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		
		// The tween drives a 0 to 1 factor, and currentColor updates only on completion, so a
		// tween interrupted mid-way restarts from the older color.
		LeanTween.value(gameObject, (float value) =>
		{
			ChangeColorAllBuilding(Color.Lerp(currentColor, color, value));
		}, 0f, 1f, duration).setUseEstimatedTime(true).setOnComplete(() =>
		{
			currentColor = color;
		});

        changedColor = setOldColor;

		// A countdown already running is not restarted; it is extended. For example, a call with
		// changeBackTime 3 while 1 second remains sets freezeDuration to 3 for the same coroutine.
		if (changeBackTime != 0 && freezeDuration <= 0)
		{
			StartCoroutine(ChangeBackColor(changeBackTime, Color.white, changeBackDuration));	
		}
		freezeDuration = changeBackTime;
	}

	IEnumerator ChangeBackColor(int _changeBackTime, Color _oldColor, float _changeBackDuration)
	{
		while (true)
		{
			yield return null;
			
			freezeDuration -= Time.deltaTime;
			if (freezeDuration <= 0)
			{
				break;
			}
		}
		// Passing false leaves changedColor clear, so disabling the object later skips the reset
		// to white.
		ChangeColorTo(_oldColor, _changeBackDuration, false);
	}

	public void ChangeColorAllBuilding(Color color)
	{
		int length = alphaAnimators.Length;
		for (int i = 0; i < length; i++)
		{
			alphaAnimators[i].color = color;
		}
		
		length = spriteImages.Length;
		for (int i = 0; i < length; i++)
		{
			spriteImages[i].color = color;
		}
	}

	void OnDisable()
	{
		// This resets the tint immediately, without a tween.
		if (changedColor)
		{
			ChangeColorAllBuilding(Color.white);
			changedColor = false;
		}
	}
}
