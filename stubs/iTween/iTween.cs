// Stands in for iTween: MoveTo and RotateTo add a tween component to the object, which runs on the stand-in's
// frame time (Time.deltaTime) over "time" (default 1 s) or at "speed", after "delay", in world or local space
// ("islocal"), then calls "oncomplete" by name on "oncompletetarget" (else on the moved object), with
// "oncompleteparams" if given.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeInQuad, easeOutSine, easeInOutSine }

	Hashtable args;
	bool rotate;
	bool running;
	bool done;
	float delay;
	float duration;
	float elapsed;
	Vector3 from;
	Vector3 to;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, false);
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, args, true);
	}

	static void Launch(GameObject target, Hashtable args, bool rotate)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.args = args;
		tween.rotate = rotate;
		tween.delay = Number("delay", args, 0f);
	}

	static float Number(string key, Hashtable args, float otherwise)
	{
		return args.Contains(key) ? Convert.ToSingle(args[key]) : otherwise;
	}

	bool IsLocal
	{
		get { return args.Contains("islocal") && (bool)args["islocal"]; }
	}

	Vector3 Value
	{
		get
		{
			if (rotate) return IsLocal ? transform.localEulerAngles : transform.eulerAngles;
			return IsLocal ? transform.localPosition : transform.position;
		}
		set
		{
			if (rotate && IsLocal) transform.localEulerAngles = value;
			else if (rotate) transform.eulerAngles = value;
			else if (IsLocal) transform.localPosition = value;
			else transform.position = value;
		}
	}

	void Update()
	{
		if (done) return;
		if (!running)
		{
			delay -= Time.deltaTime;
			if (delay > 0f) return;
			from = Value;
			// A move reads only "position" here; iTween also takes "x", "y" and "z" keys.
			to = rotate ? new Vector3(Number("x", args, from.x), Number("y", args, from.y), Number("z", args, from.z)) : (Vector3)args["position"];
			duration = args.Contains("speed") ? (to - from).magnitude / Number("speed", args, 1f) : Number("time", args, 1f);
			running = true;
		}
		elapsed += Time.deltaTime;
		float t = duration > 0f ? Math.Min(elapsed / duration, 1f) : 1f;
		Value = from + (to - from) * Ease(t);
		if (t < 1f) return;
		done = true;
		Destroy(this);
		if (args.Contains("oncomplete"))
		{
			GameObject target = args.Contains("oncompletetarget") ? (GameObject)args["oncompletetarget"] : gameObject;
			if (args.Contains("oncompleteparams")) target.SendMessage((string)args["oncomplete"], args["oncompleteparams"]);
			else target.SendMessage((string)args["oncomplete"]);
		}
	}

	float Ease(float t)
	{
		// With no easeType this stub eases linearly, while iTween's default is easeOutExpo.
		object e = args.Contains("easeType") ? args["easeType"] : EaseType.linear;
		EaseType ease = e is string ? (EaseType)Enum.Parse(typeof(EaseType), (string)e) : (EaseType)e;
		switch (ease)
		{
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutSine: return MathF.Sin(t * MathF.PI / 2f);
			case EaseType.easeInOutSine: return (1f - MathF.Cos(t * MathF.PI)) / 2f;
			default: return t;
		}
	}
}
