// Replacement for 2D Toolkit's sprite animation: clips by name (made on first use where no library data exists), frames advanced with Time, completion reported.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
}

public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, LoopSection, Once, PingPong, RandomFrame, RandomLoop, Single }

	public string name = "";
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30f;
	public int loopStart;
	public WrapMode wrapMode = WrapMode.Loop;

	// A clip for a name that no library holds: one frame that leaves the sprite as it is.
	internal static tk2dSpriteAnimationClip Make(string name)
	{
		tk2dSpriteAnimationClip clip = new tk2dSpriteAnimationClip();
		clip.name = name;
		clip.frames = new tk2dSpriteAnimationFrame[] { new tk2dSpriteAnimationFrame() };
		return clip;
	}
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	internal static int IndexOf(IList<tk2dSpriteAnimationClip> list, string name)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].name == name) return i;
		}
		return -1;
	}

	public int GetClipIdByName(string name) { return IndexOf(clips, name); }

	public int GetClipIdByName(tk2dSpriteAnimationClip clip) { return Array.IndexOf(clips, clip); }

	public tk2dSpriteAnimationClip GetClipById(int id)
	{
		return id >= 0 && id < clips.Length ? clips[id] : null;
	}

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		return GetClipById(GetClipIdByName(name));
	}

	internal tk2dSpriteAnimationClip Add(tk2dSpriteAnimationClip clip)
	{
		Array.Resize(ref clips, clips.Length + 1);
		clips[clips.Length - 1] = clip;
		return clip;
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation library;
	public int defaultClipId;
	public bool playAutomatically;

	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	readonly List<tk2dSpriteAnimationClip> madeClips = new List<tk2dSpriteAnimationClip>();
	tk2dSpriteAnimationClip currentClip;
	float clipTime;
	float clipFps = -1f;
	int previousFrame = -1;
	bool playing;
	bool paused;
	tk2dBaseSprite _sprite;

	public tk2dSpriteAnimation Library { get { return library; } set { library = value; } }

	public int DefaultClipId { get { return defaultClipId; } set { defaultClipId = value; } }

	public tk2dSpriteAnimationClip DefaultClip
	{
		get
		{
			tk2dSpriteAnimationClip clip = GetClipById(defaultClipId);
			// When no clip has the default id and none exist at all, this stub falls back to a
			// clip named Default, which GetClipByName makes on the spot; 2D Toolkit's DefaultClip
			// just gives null here.
			if (clip == null && ClipCount() == 0) clip = GetClipByName("Default");
			return clip;
		}
	}

	public tk2dSpriteAnimationClip CurrentClip { get { return currentClip; } }

	public bool Playing { get { return playing; } }

	public bool Paused { get { return paused; } }

	public float ClipFps { get { return clipFps; } set { clipFps = value; } }

	public int CurrentFrame { get { return previousFrame < 0 ? 0 : previousFrame; } }

	public tk2dBaseSprite Sprite
	{
		get
		{
			if (_sprite == null) _sprite = GetComponent<tk2dBaseSprite>();
			return _sprite;
		}
	}

	int ClipCount() { return library != null ? library.clips.Length : madeClips.Count; }

	public tk2dSpriteAnimationClip GetClipById(int id)
	{
		if (library != null) return library.GetClipById(id);
		return id >= 0 && id < madeClips.Count ? madeClips[id] : null;
	}

	public int GetClipIdByName(string name)
	{
		return library != null ? library.GetClipIdByName(name) : tk2dSpriteAnimation.IndexOf(madeClips, name);
	}

	// The clip of that name; one is made when the library has none.
	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		tk2dSpriteAnimationClip clip = GetClipById(GetClipIdByName(name));
		if (clip != null) return clip;
		// For an unknown name, 2D Toolkit's animator gives null and its Play(name) logs an error.
		// This stub instead adds a one-frame clip to the library, or to madeClips without one, so
		// later lookups find it and the clip count grows by one.
		clip = tk2dSpriteAnimationClip.Make(name);
		if (library != null) library.Add(clip);
		else madeClips.Add(clip);
		return clip;
	}

	void Start()
	{
		if (playAutomatically) Play(DefaultClip);
	}

	public void Play()
	{
		if (currentClip == null) currentClip = DefaultClip;
		Play(currentClip);
	}

	public void Play(string name)
	{
		Play(GetClipByName(name));
	}

	public void Play(tk2dSpriteAnimationClip clip)
	{
		Play(clip, 0f, 0f);
	}

	// Plays from clipStartTime seconds in; overrideFps above zero replaces the clip's rate.
	public void Play(tk2dSpriteAnimationClip clip, float clipStartTime, float overrideFps)
	{
		if (clip == null) return;
		currentClip = clip;
		clipFps = overrideFps > 0f ? overrideFps : clip.fps;
		clipTime = clipStartTime * clipFps;
		previousFrame = -1;
		playing = true;
		paused = false;
		if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Single)
		{
			SetFrameInternal(0);
			playing = false;
			return;
		}
		UpdateFrame(false);
	}

	public void PlayFrom(float clipStartTime)
	{
		Play(currentClip ?? DefaultClip, clipStartTime, 0f);
	}

	public void Stop()
	{
		playing = false;
	}

	public void Pause()
	{
		paused = true;
	}

	public void Resume()
	{
		paused = false;
	}

	public void SetFrame(int currFrame)
	{
		if (currentClip == null) currentClip = DefaultClip;
		if (currentClip == null || currentClip.frames.Length == 0) return;
		int frame = currFrame % currentClip.frames.Length;
		clipTime = frame;
		SetFrameInternal(frame);
	}

	void SetFrameInternal(int frame)
	{
		previousFrame = frame;
		tk2dSpriteAnimationFrame f = currentClip.frames[frame];
		if (f != null && f.spriteCollection != null && Sprite != null) Sprite.SetSprite(f.spriteCollection, f.spriteId);
	}

	void Update()
	{
		if (!playing || paused || currentClip == null) return;
		clipTime += Time.deltaTime * clipFps;
		UpdateFrame(true);
	}

	void UpdateFrame(bool canComplete)
	{
		int n = currentClip.frames.Length;
		if (n == 0) return;
		int t = (int)clipTime;
		int frame;
		switch (currentClip.wrapMode)
		{
			case tk2dSpriteAnimationClip.WrapMode.Once:
				if (t >= n)
				{
					SetFrameInternal(n - 1);
					playing = false;
					if (canComplete && AnimationCompleted != null) AnimationCompleted(this, currentClip);
					return;
				}
				frame = t;
				break;
			case tk2dSpriteAnimationClip.WrapMode.PingPong:
				int period = n > 1 ? 2 * n - 2 : 1;
				frame = t % period;
				if (frame >= n) frame = period - frame;
				break;
			case tk2dSpriteAnimationClip.WrapMode.LoopSection:
				int start = Mathf.Clamp(currentClip.loopStart, 0, n - 1);
				frame = t < start ? t : start + (t - start) % (n - start);
				break;
			// RandomFrame and RandomLoop also land here and play their frames in order as a plain
			// loop, whereas 2D Toolkit picks their frames at random.
			default:
				frame = t % n;
				break;
		}
		if (frame != previousFrame) SetFrameInternal(frame);
	}
}
