// Replacement for LeanTween: tweens of position, scale, rotation, alpha and float values, advanced each frame by a hidden runner.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
	notUsed, linear, easeOutQuad, easeInOutQuad, easeOutCubic, easeOutQuart, easeInQuint, easeOutBack,
	once, clamp, pingPong
}

public class LTDescr
{
	internal enum Kind { Move, MoveLocal, MoveX, Scale, RotateLocal, RotateAround, Alpha, Value }

	internal Kind kind;
	internal GameObject gameObject;
	internal Transform trans;
	internal float time;
	internal float passed;
	internal float delay;
	internal bool started;
	internal bool direction = true;
	internal LeanTweenType tweenType = LeanTweenType.linear;
	internal LeanTweenType loopType = LeanTweenType.once;
	internal int loopCount;
	internal bool useEstimatedTime;
	internal Vector3 from, to;
	internal Vector3 axis;
	internal Quaternion origRotation;
	internal Action<float> onUpdateFloat;
	internal Action<Vector3> onUpdateVector3;
	internal Action<float, object> onUpdateFloatObject;
	internal object onUpdateParam;
	internal Action onComplete;
	internal Action<object> onCompleteObject;
	internal object onCompleteParam;
	internal string onCompleteMessage;
	internal GameObject onCompleteTarget;
	internal bool fromSet;

	public LTDescr setEase(LeanTweenType easeType) { tweenType = easeType; return this; }
	public LTDescr setDelay(float delay) { this.delay = delay; return this; }
	public LTDescr setUseEstimatedTime(bool useEstimatedTime) { this.useEstimatedTime = useEstimatedTime; return this; }
	public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
	public LTDescr setOnComplete(Action<object> onComplete) { onCompleteObject = onComplete; return this; }
	public LTDescr setOnUpdate(Action<float, object> onUpdate) { onUpdateFloatObject = onUpdate; return this; }
	public LTDescr setOnUpdateParam(object onUpdateParam) { this.onUpdateParam = onUpdateParam; return this; }

	public LTDescr setLoopPingPong()
	{
		loopType = LeanTweenType.pingPong;
		if (loopCount == 0) loopCount = -1;
		return this;
	}

	public LTDescr setLoopClamp()
	{
		loopType = LeanTweenType.clamp;
		if (loopCount == 0) loopCount = -1;
		return this;
	}

	public LTDescr setRepeat(int repeat)
	{
		loopCount = repeat;
		if (loopType == LeanTweenType.once && (repeat > 1 || repeat < 0)) loopType = LeanTweenType.clamp;
		return this;
	}

	internal void ApplyOptions(Hashtable optional)
	{
		if (optional == null) return;
		if (optional["ease"] is LeanTweenType) tweenType = (LeanTweenType)optional["ease"];
		if (optional["delay"] != null) delay = Convert.ToSingle(optional["delay"]);
		if (optional["useEstimatedTime"] is bool) useEstimatedTime = (bool)optional["useEstimatedTime"];
		if (optional["loopType"] is LeanTweenType)
		{
			loopType = (LeanTweenType)optional["loopType"];
			if (loopCount == 0) loopCount = -1;
		}
		if (optional["repeat"] != null) setRepeat(Convert.ToInt32(optional["repeat"]));
		object complete = optional["onComplete"];
		if (complete is string) onCompleteMessage = (string)complete;
		else if (complete is Action) onComplete = (Action)complete;
		else if (complete is Action<object>) onCompleteObject = (Action<object>)complete;
		onCompleteTarget = optional["onCompleteTarget"] as GameObject;
		onCompleteParam = optional["onCompleteParam"];
		if (optional["onUpdate"] is Action<float>) onUpdateFloat = (Action<float>)optional["onUpdate"];
	}

	// Reads the start value once the delay has passed, as LeanTween does.
	internal void Begin()
	{
		started = true;
		if (fromSet) return;
		switch (kind)
		{
			case Kind.Move: from = trans.position; break;
			case Kind.MoveLocal: from = trans.localPosition; break;
			case Kind.MoveX: from = new Vector3(trans.position.x, 0f, 0f); break;
			case Kind.Scale: from = trans.localScale; break;
			case Kind.RotateLocal: from = trans.localEulerAngles; break;
			case Kind.RotateAround: origRotation = trans.localRotation; from = Vector3.zero; break;
			case Kind.Alpha:
				Renderer renderer = gameObject.GetComponent<Renderer>();
				from = new Vector3(renderer != null && renderer.material != null ? renderer.material.color.a : 1f, 0f, 0f);
				break;
		}
	}

	internal void Apply(float ratio)
	{
		float e = LeanTween.Ease(tweenType, ratio);
		Vector3 v = from + (to - from) * e;
		switch (kind)
		{
			case Kind.Move: trans.position = v; break;
			case Kind.MoveLocal: trans.localPosition = v; break;
			case Kind.MoveX: Vector3 p = trans.position; p.x = v.x; trans.position = p; break;
			case Kind.Scale: trans.localScale = v; break;
			case Kind.RotateLocal: trans.localEulerAngles = v; break;
			case Kind.RotateAround: trans.localRotation = origRotation * Quaternion.AngleAxis(v.x, axis); break;
			case Kind.Alpha:
				Renderer renderer = gameObject.GetComponent<Renderer>();
				if (renderer != null && renderer.material != null)
				{
					Color c = renderer.material.color;
					c.a = v.x;
					renderer.material.color = c;
				}
				break;
		}
		float val = kind == Kind.Value || kind == Kind.Alpha || kind == Kind.RotateAround || kind == Kind.MoveX ? v.x : e;
		if (onUpdateFloat != null) onUpdateFloat(val);
		if (onUpdateVector3 != null) onUpdateVector3(v);
		if (onUpdateFloatObject != null) onUpdateFloatObject(val, onUpdateParam);
	}

	internal void Complete()
	{
		if (onComplete != null) onComplete();
		if (onCompleteObject != null) onCompleteObject(onCompleteParam);
		if (onCompleteMessage != null)
		{
			GameObject target = onCompleteTarget != null ? onCompleteTarget : gameObject;
			if (target != null)
			{
				if (onCompleteParam != null) target.SendMessage(onCompleteMessage, onCompleteParam);
				else target.SendMessage(onCompleteMessage);
			}
		}
	}
}

public class LeanTween : MonoBehaviour
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static LeanTween runner;

	static void EnsureRunner()
	{
		if (runner != null) return;
		GameObject go = new GameObject("~LeanTween");
		DontDestroyOnLoad(go);
		runner = go.AddComponent<LeanTween>();
	}

	static LTDescr Add(LTDescr d, Hashtable optional)
	{
		EnsureRunner();
		d.trans = d.gameObject.transform;
		d.ApplyOptions(optional);
		tweens.Add(d);
		return d;
	}

	void Update()
	{
		Advance(Time.deltaTime, Time.unscaledDeltaTime);
	}

	// Steps every tween by dt seconds: waits out the delay, sets the eased value, loops, and calls the completion.
	// useEstimatedTime tweens go by unscaled time, the others by scaled time.
	static void Advance(float dt, float unscaledDt)
	{
		LTDescr[] current = tweens.ToArray();
		for (int i = 0; i < current.Length; i++)
		{
			LTDescr d = current[i];
			if (!tweens.Contains(d)) continue;
			if (d.gameObject == null)
			{
				tweens.Remove(d);
				continue;
			}
			float step = d.useEstimatedTime ? unscaledDt : dt;
			if (d.delay > 0f)
			{
				d.delay -= step;
				if (d.delay > 0f) continue;
				step = -d.delay;
				d.delay = 0f;
			}
			if (!d.started) d.Begin();
			d.passed += step;
			float ratio = d.time > 0f ? Mathf.Clamp01(d.passed / d.time) : 1f;
			d.Apply(d.direction ? ratio : 1f - ratio);
			if (ratio < 1f) continue;

			if (d.loopType != LeanTweenType.once && d.loopCount != 0 && d.loopCount != 1)
			{
				if (d.loopCount > 0) d.loopCount--;
				d.passed = 0f;
				if (d.loopType == LeanTweenType.pingPong) d.direction = !d.direction;
				continue;
			}
			tweens.Remove(d);
			d.Complete();
		}
	}

	internal static float Ease(LeanTweenType type, float t)
	{
		switch (type)
		{
			case LeanTweenType.easeOutQuad: return -t * (t - 2f);
			case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
			case LeanTweenType.easeOutCubic: t -= 1f; return t * t * t + 1f;
			case LeanTweenType.easeOutQuart: t -= 1f; return 1f - t * t * t * t;
			case LeanTweenType.easeInQuint: return t * t * t * t * t;
			case LeanTweenType.easeOutBack: const float s = 1.70158f; t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
			default: return t;
		}
	}

	static LTDescr Make(LTDescr.Kind kind, GameObject gameObject, Vector3 to, float time)
	{
		LTDescr d = new LTDescr();
		d.kind = kind;
		d.gameObject = gameObject;
		d.to = to;
		d.time = time;
		return d;
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return move(gameObject, to, time, null); }
	public static LTDescr move(GameObject gameObject, Vector3 to, float time, Hashtable optional) { return Add(Make(LTDescr.Kind.Move, gameObject, to, time), optional); }

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return moveLocal(gameObject, to, time, null); }
	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time, Hashtable optional) { return Add(Make(LTDescr.Kind.MoveLocal, gameObject, to, time), optional); }

	public static LTDescr moveX(GameObject gameObject, float to, float time) { return moveX(gameObject, to, time, null); }
	public static LTDescr moveX(GameObject gameObject, float to, float time, Hashtable optional) { return Add(Make(LTDescr.Kind.MoveX, gameObject, new Vector3(to, 0f, 0f), time), optional); }

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return scale(gameObject, to, time, null); }
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time, Hashtable optional) { return Add(Make(LTDescr.Kind.Scale, gameObject, to, time), optional); }

	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { return rotateLocal(gameObject, to, time, null); }
	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time, Hashtable optional) { return Add(Make(LTDescr.Kind.RotateLocal, gameObject, to, time), optional); }

	public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
	{
		LTDescr d = Make(LTDescr.Kind.RotateAround, gameObject, new Vector3(add, 0f, 0f), time);
		d.axis = axis;
		return Add(d, null);
	}

	public static LTDescr alpha(GameObject gameObject, float to, float time) { return alpha(gameObject, to, time, null); }
	public static LTDescr alpha(GameObject gameObject, float to, float time, Hashtable optional) { return Add(Make(LTDescr.Kind.Alpha, gameObject, new Vector3(to, 0f, 0f), time), optional); }

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) { return value(gameObject, callOnUpdate, from, to, time, null); }

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time, Hashtable optional)
	{
		LTDescr d = Make(LTDescr.Kind.Value, gameObject, new Vector3(to, 0f, 0f), time);
		d.from = new Vector3(from, 0f, 0f);
		d.fromSet = true;
		d.onUpdateFloat = callOnUpdate;
		return Add(d, optional);
	}

	public static LTDescr value(GameObject gameObject, Action<float, object> callOnUpdate, float from, float to, float time)
	{
		LTDescr d = Make(LTDescr.Kind.Value, gameObject, new Vector3(to, 0f, 0f), time);
		d.from = new Vector3(from, 0f, 0f);
		d.fromSet = true;
		d.onUpdateFloatObject = callOnUpdate;
		return Add(d, null);
	}

	public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
	{
		LTDescr d = Make(LTDescr.Kind.Value, gameObject, to, time);
		d.from = from;
		d.fromSet = true;
		d.onUpdateVector3 = callOnUpdate;
		return Add(d, null);
	}

	// Stops every tween of the object without calling their completions.
	public static void cancel(GameObject gameObject)
	{
		tweens.RemoveAll(d => d.gameObject == gameObject);
	}

	public static bool isTweening(GameObject gameObject)
	{
		return tweens.Exists(d => d.gameObject == gameObject);
	}
}
