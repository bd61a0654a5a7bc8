// Replacement for HOTween: tweens properties named by string (found by reflection), advanced each frame by a hidden runner.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using UnityEngine;

namespace Holoville.HOTween
{
	/// <summary>
	/// Only these two curves exist in this stub, while HOTween's EaseType has many more. Step
	/// treats any value other than EaseOutQuad as linear.
	/// </summary>
	public enum EaseType { Linear, EaseOutQuad }

	public enum TweenType { To, From, Restart }

	public enum PathType { Linear, Curved }

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal EaseType easeType = EaseType.EaseOutQuad;
		internal TweenDelegate.TweenCallback onComplete;

		public TweenParms Prop(string p_propName, object p_endVal)
		{
			props.Add(new KeyValuePair<string, object>(p_propName, p_endVal));
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			easeType = p_easeType;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			return this;
		}
	}

	public class Tweener
	{
		class PropTween
		{
			public PropertyInfo property;
			public FieldInfo field;
			public object start;
			public object end;
			public PlugVector3Path path;

			public object Get(object target) { return property != null ? property.GetValue(target, null) : field.GetValue(target); }

			public void Set(object target, object value)
			{
				if (property != null) property.SetValue(target, value, null);
				else field.SetValue(target, value);
			}
		}

		internal readonly object target;
		readonly List<PropTween> props = new List<PropTween>();
		float duration;
		float elapsed;
		EaseType easeType;
		TweenDelegate.TweenCallback onComplete;
		internal bool destroyed;

		internal Tweener(object target, float duration, TweenParms parms, TweenType type)
		{
			this.target = target;
			Setup(duration, parms, type);
		}

		void Setup(float duration, TweenParms parms, TweenType type)
		{
			this.duration = duration;
			elapsed = 0f;
			easeType = parms.easeType;
			onComplete = parms.onComplete;
			props.Clear();
			Type t = target.GetType();
			foreach (KeyValuePair<string, object> kv in parms.props)
			{
				PropTween p = new PropTween();
				p.property = t.GetProperty(kv.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (p.property == null) p.field = t.GetField(kv.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (p.property == null && p.field == null)
				{
					Debug.LogWarning("HOTween: " + t.Name + " has no property " + kv.Key);
					continue;
				}
				object current = p.Get(target);
				p.path = kv.Value as PlugVector3Path;
				if (p.path != null) p.path.Prepare((Vector3)current);
				if (type == TweenType.From)
				{
					p.start = kv.Value;
					p.end = current;
					p.Set(target, p.start);
				}
				else
				{
					p.start = current;
					p.end = kv.Value;
				}
				props.Add(p);
			}
		}

		public void Kill()
		{
			if (destroyed) return;
			destroyed = true;
			HOTween.tweens.Remove(this);
		}

		public void ResetAndChangeParms(TweenType p_tweenType, float p_newDuration, TweenParms p_newParms)
		{
			if (destroyed)
			{
				Debug.LogWarning("HOTween: ResetAndChangeParms can't run because the tween was destroyed");
				return;
			}
			Setup(p_newDuration, p_newParms, p_tweenType);
		}

		// Returns true when the tween has reached its end.
		internal bool Step(float dt)
		{
			if (target is UnityEngine.Object && (UnityEngine.Object)target == null) return true;
			elapsed += dt;
			float ratio = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
			float e = easeType == EaseType.EaseOutQuad ? -ratio * (ratio - 2f) : ratio;
			for (int i = 0; i < props.Count; i++)
			{
				PropTween p = props[i];
				p.Set(target, p.path != null ? p.path.GetPoint(e) : Lerp(p.start, p.end, e));
			}
			if (ratio < 1f) return false;
			if (onComplete != null) onComplete();
			return true;
		}

		static object Lerp(object a, object b, float t)
		{
			if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * t;
			if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * t;
			if (a is Color) return Color.Lerp((Color)a, (Color)b, t);
			if (a is float) return (float)a + ((float)b - (float)a) * t;
			// Any other value type stays at its start value until the tween finishes and then
			// jumps to the end value. HOTween itself tweens ints, quaternions, rects and strings
			// through its plugins.
			return t < 1f ? a : b;
		}
	}

	public class HOTween : MonoBehaviour
	{
		internal static readonly List<Tweener> tweens = new List<Tweener>();
		static HOTween runner;

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			if (runner == null)
			{
				GameObject go = new GameObject("HOTween");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<HOTween>();
			}
			Tweener tweener = new Tweener(p_target, p_duration, p_parms, TweenType.To);
			tweens.Add(tweener);
			return tweener;
		}

		void Update()
		{
			Tweener[] current = tweens.ToArray();
			for (int i = 0; i < current.Length; i++)
			{
				if (current[i].destroyed) continue;
				if (current[i].Step(Time.deltaTime)) current[i].Kill();
			}
		}
	}
}

namespace Holoville.HOTween.Core
{
	public static class TweenDelegate
	{
		public delegate void TweenCallback();
	}
}

namespace Holoville.HOTween.Plugins
{
	// A path from the property's current value through the given points, at constant speed along its length.
	public class PlugVector3Path
	{
		readonly Vector3[] waypoints;
		readonly PathType pathType;
		Vector3[] points;
		float[] lengths;
		float total;

		public PlugVector3Path(Vector3[] p_path, PathType p_type)
		{
			waypoints = p_path;
			pathType = p_type;
		}

		internal void Prepare(Vector3 start)
		{
			points = new Vector3[waypoints.Length + 1];
			points[0] = start;
			Array.Copy(waypoints, 0, points, 1, waypoints.Length);
			lengths = new float[points.Length - 1];
			total = 0f;
			for (int i = 0; i < lengths.Length; i++)
			{
				lengths[i] = Vector3.Distance(points[i], points[i + 1]);
				total += lengths[i];
			}
		}

		internal Vector3 GetPoint(float t)
		{
			if (lengths.Length == 0) return points[0];
			float d = t * total;
			int i = 0;
			while (i < lengths.Length - 1 && d > lengths[i])
			{
				d -= lengths[i];
				i++;
			}
			float u = lengths[i] > 0f ? Mathf.Clamp01(d / lengths[i]) : 1f;
			if (pathType == PathType.Linear) return points[i] + (points[i + 1] - points[i]) * u;
			// Catmull-Rom through the neighbouring points.
			Vector3 p0 = points[Mathf.Max(i - 1, 0)], p1 = points[i], p2 = points[i + 1], p3 = points[Mathf.Min(i + 2, points.Length - 1)];
			float u2 = u * u, u3 = u2 * u;
			return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
		}
	}
}
