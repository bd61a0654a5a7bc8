// Stand-ins for the Unity engine's legacy Animation, AnimationState, AnimationClip and AnimationCurve: clips are kept by name and "play" for their length on the frame clock; curves evaluate their keys.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }
	public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

	public sealed class AnimationClip : Object
	{
		public float length = 1f;
		public float frameRate = 30f;
		public WrapMode wrapMode;
		public bool legacy = true;
		/// <summary>
		/// Curves passed here are dropped, so the clip never moves anything; in Unity, SetCurve
		/// animates the named property.
		/// </summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
		public void ClearCurves() { }
	}

	public sealed class AnimationState
	{
		internal float startTime;
		public AnimationClip clip;
		public string name;
		public bool enabled;
		public float weight = 1f;
		public float speed = 1f;
		public float time;
		public float normalizedTime { get { return length > 0f ? time / length : 1f; } set { time = value * length; } }
		public float normalizedSpeed { get { return length > 0f ? speed / length : speed; } set { speed = value * length; } }
		public float length { get { return clip != null ? clip.length : 0f; } }
		public WrapMode wrapMode;
		public int layer;
		public AnimationBlendMode blendMode;
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState>();
		AnimationState playing;

		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		public bool animatePhysics;
		public AnimationCullingType cullingType;

		public AnimationState this[string name] { get { return Find(name); } }

		AnimationState Find(string name)
		{
			foreach (AnimationState s in states) if (s.name == name) return s;
			if (clip != null && clip.name == name) return Add(clip, name);
			return null;
		}

		AnimationState Add(AnimationClip c, string name)
		{
			AnimationState s = new AnimationState();
			s.clip = c; s.name = name; s.wrapMode = c != null ? c.wrapMode : WrapMode.Default;
			states.Add(s);
			return s;
		}

		public void AddClip(AnimationClip clip, string newName) { RemoveClip(newName); Add(clip, newName); }
		/// <summary>
		/// The frame range is ignored and the whole clip is added, while Unity adds only the part
		/// between firstFrame and lastFrame.
		/// </summary>
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
		public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }
		public void RemoveClip(AnimationClip clip) { states.RemoveAll(s => s.clip == clip); }
		public int GetClipCount() { return states.Count; }
		public AnimationClip GetClip(string name) { AnimationState s = Find(name); return s != null ? s.clip : null; }

		// A state plays for its clip's length, measured on Time.time; looping states play until stopped.
		public bool isPlaying { get { return IsPlayingState(playing); } }
		public bool IsPlaying(string name) { AnimationState s = Find(name); return s != null && s == playing && IsPlayingState(s); }

		bool IsPlayingState(AnimationState s)
		{
			if (s == null || !s.enabled) return false;
			WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
			if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return true;
			return Time.time - s.startTime < s.length / Mathf.Max(0.0001f, Mathf.Abs(s.speed));
		}

		public bool Play() { return clip != null ? Play(clip.name) : false; }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = Find(animation);
			if (s == null) return false;
			if (playing != null) playing.enabled = false;
			s.enabled = true;
			s.startTime = Time.time;
			s.time = 0f;
			playing = s;
			return true;
		}

		/// <summary>
		/// Each CrossFade switches at once with no fade, ignoring fadeLength and mode; Unity fades
		/// the new state in over fadeLength.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation); }
		/// <summary>
		/// Plays at once instead of after the current animation ends, and returns the named state
		/// itself; Unity queues a new copy of the state.
		/// </summary>
		public AnimationState PlayQueued(string animation) { Play(animation); return Find(animation); }
		public AnimationState PlayQueued(string animation, QueueMode queue) { Play(animation); return Find(animation); }
		public AnimationState CrossFadeQueued(string animation) { Play(animation); return Find(animation); }
		/// <summary>
		/// Blend changes no weight in this stub; Unity fades the state's weight toward
		/// targetWeight.
		/// </summary>
		public void Blend(string animation) { }
		public void Blend(string animation, float targetWeight) { }
		public void Blend(string animation, float targetWeight, float fadeLength) { }
		public void Stop() { foreach (AnimationState s in states) s.enabled = false; playing = null; }
		public void Stop(string name) { AnimationState s = Find(name); if (s != null) { s.enabled = false; if (s == playing) playing = null; } }
		public void Rewind() { foreach (AnimationState s in states) { s.time = 0f; s.startTime = Time.time; } }
		public void Rewind(string name) { AnimationState s = Find(name); if (s != null) { s.time = 0f; s.startTime = Time.time; } }
		public void Sample() { }

		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
	}

	[Serializable]
	public struct Keyframe
	{
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; tangentMode = 0; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; tangentMode = 0; }
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public int tangentMode { get; set; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public WrapMode preWrapMode;
		public WrapMode postWrapMode;

		public AnimationCurve() { keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }

		public int length { get { return keys.Length; } }
		public Keyframe this[int index] { get { return keys[index]; } }

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe key)
		{
			List<Keyframe> list = new List<Keyframe>(keys);
			list.Add(key);
			list.Sort((a, b) => a.time.CompareTo(b.time));
			keys = list.ToArray();
			return list.IndexOf(key);
		}

		// Hermite interpolation between keys, clamped outside them.
		public float Evaluate(float time)
		{
			// Times outside the keys clamp to the end values whatever preWrapMode and postWrapMode
			// say; Unity loops or ping-pongs there when those modes ask for it.
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
			for (int i = 0; i < keys.Length - 1; i++)
			{
				Keyframe a = keys[i], b = keys[i + 1];
				if (time > b.time) continue;
				float dt = b.time - a.time;
				if (dt <= 0f) return b.value;
				float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
				float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
				return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * m1;
			}
			return keys[keys.Length - 1].value;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
