// Stand-in for LeanTween (the tweening library): alpha, move, moveLocal, scale, scaleX and cancel,
// with LTDescr.setEase / setDelay / onComplete and LeanTweenType. Tweens move their
// values over frames of the engine stand-in's time, driven by a hidden MonoBehaviour ("~LeanTween"),
// and fire onComplete after the last step.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only four of LeanTween's ease types exist here; the library itself has many more, such as
/// easeInQuad or easeOutBack.
/// </summary>
public enum LeanTweenType
{
	linear,
	easeOutExpo,
	easeInOutBounce,
	easeSpring,
}

/// <summary>One running tween.</summary>
public class LTDescr
{
	public Action onComplete;

	internal GameObject target;
	internal float time;
	internal float delay;
	internal float passed;
	internal bool started;
	internal LeanTweenType easeType = LeanTweenType.linear;
	internal Func<Vector3> getFrom;
	internal Action<Vector3> apply;
	internal Vector3 from;
	internal Vector3 to;

	public LTDescr setEase(LeanTweenType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		return this;
	}

	/// <summary>Advances by dt; true once finished.</summary>
	internal bool Step(float dt)
	{
		if (delay > 0f)
		{
			delay -= dt;
			if (delay > 0f)
			{
				return false;
			}
			dt = -delay;
			delay = 0f;
		}
		if (!started)
		{
			from = getFrom();
			started = true;
		}
		passed += dt;
		float ratio = time <= 0f ? 1f : Mathf.Clamp01(passed / time);
		float eased = ratio >= 1f ? 1f : LeanTween.Ease(easeType, ratio);
		apply(from + (to - from) * eased);
		return ratio >= 1f;
	}
}

public class LeanTween : MonoBehaviour
{
	static LeanTween runner;
	static readonly List<LTDescr> tweens = new List<LTDescr>();

	public static LTDescr alpha(RectTransform rectTransform, float to, float time)
	{
		UnityEngine.UI.Graphic graphic = rectTransform.GetComponent<UnityEngine.UI.Graphic>();
		return Add(rectTransform.gameObject, time, new Vector3(to, 0f, 0f),
			() => new Vector3(graphic != null ? graphic.color.a : 1f, 0f, 0f),
			v =>
			{
				if (graphic != null)
				{
					Color color = graphic.color;
					color.a = v.x;
					graphic.color = color;
				}
			});
	}

	/// <summary>Moves the anchored position.</summary>
	public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
	{
		return Add(rectTransform.gameObject, time, to,
			() => new Vector3(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y, 0f),
			v => rectTransform.anchoredPosition = new Vector2(v.x, v.y));
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		Transform transform = gameObject.transform;
		return Add(gameObject, time, to,
			() => transform.localPosition,
			v => transform.localPosition = v);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Transform transform = gameObject.transform;
		return Add(gameObject, time, to,
			() => transform.localScale,
			v => transform.localScale = v);
	}

	public static LTDescr scaleX(GameObject gameObject, float to, float time)
	{
		Transform transform = gameObject.transform;
		return Add(gameObject, time, new Vector3(to, 0f, 0f),
			() => new Vector3(transform.localScale.x, 0f, 0f),
			v =>
			{
				Vector3 scale = transform.localScale;
				scale.x = v.x;
				transform.localScale = scale;
			});
	}

	/// <summary>Stops every tween on the object; their onComplete does not fire.</summary>
	public static void cancel(GameObject gameObject)
	{
		tweens.RemoveAll(t => ReferenceEquals(t.target, gameObject));
	}

	static LTDescr Add(GameObject target, float time, Vector3 to, Func<Vector3> getFrom, Action<Vector3> apply)
	{
		if (runner == null)
		{
			tweens.Clear();
			GameObject holder = new GameObject("~LeanTween");
			DontDestroyOnLoad(holder);
			runner = holder.AddComponent<LeanTween>();
		}
		LTDescr tween = new LTDescr { target = target, time = time, to = to, getFrom = getFrom, apply = apply };
		tweens.Add(tween);
		return tween;
	}

	void Update()
	{
		if (runner != this)
		{
			return;
		}
		float dt = Time.deltaTime;
		foreach (LTDescr tween in tweens.ToArray())
		{
			if (!tweens.Contains(tween))
			{
				continue; // cancelled by an earlier onComplete this frame
			}
			if (tween.target == null)
			{
				tweens.Remove(tween);
				continue;
			}
			if (tween.Step(dt))
			{
				tweens.Remove(tween);
				if (tween.onComplete != null)
				{
					tween.onComplete();
				}
			}
		}
	}

	internal static float Ease(LeanTweenType type, float t)
	{
		switch (type)
		{
			case LeanTweenType.easeOutExpo:
				return 1f - Mathf.Pow(2f, -10f * t);
			case LeanTweenType.easeInOutBounce:
				return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) * 0.5f : (1f + BounceOut(2f * t - 1f)) * 0.5f;
			// LeanTween's own spring ease uses a different formula, so the values between start
			// and end differ from the library's, though both curves end on the target.
			case LeanTweenType.easeSpring:
				// Overshoots a little and settles on the target.
				return 1f - Mathf.Cos(t * Mathf.PI * 2.5f) * Mathf.Pow(1f - t, 2.2f);
			default:
				return t;
		}
	}

	static float BounceOut(float t)
	{
		if (t < 1f / 2.75f)
		{
			return 7.5625f * t * t;
		}
		if (t < 2f / 2.75f)
		{
			t -= 1.5f / 2.75f;
			return 7.5625f * t * t + 0.75f;
		}
		if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			return 7.5625f * t * t + 0.9375f;
		}
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
