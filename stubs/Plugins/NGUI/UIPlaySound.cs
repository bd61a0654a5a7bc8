// Replacement for NGUI's UIPlaySound: plays its clip on click; there is no sound device, so nothing is heard.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
	}

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch = 1f;

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick) Play();
	}

	void OnPress(bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Play();
	}

	public void Play()
	{
		// No sound device: nothing to play on.
	}
}
