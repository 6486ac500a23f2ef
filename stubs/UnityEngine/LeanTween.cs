// Stand-in for the LeanTween tweening library (LeanTween, LTDescr, LeanTweenType); not the real LeanTween.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs tweens headless. Each factory adds an LTDescr to one static list, and Update, called once a
/// frame with the frame's delta, ticks each live tween: it reads the start value on the first tick,
/// eases the ratio, and lands exactly on the target at the end before sending onComplete. Unlike
/// the real library, only these eleven ease types exist, setEase takes no curve, there is no
/// setDelay, looping or pausing, and a tween cannot be cancelled by its id.
/// </summary>
public enum LeanTweenType { linear, easeOutQuad, easeInQuad, easeInCubic, easeOutCubic, easeOutSine, easeOutExpo, easeOutBack, easeInBack, easeOutBounce, easeInOutBounce }

/// <summary>One tween. Each frame it advances by Time.deltaTime; at the end it lands exactly on its target, sends onUpdate with it and then onComplete.</summary>
public class LTDescr
{
    internal GameObject target;
    internal bool hasTarget, done;
    internal float duration, passed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Func<Action<float>> begin;   // reads the start value when the tween starts; returns the step for an eased ratio
    Action<float> step;
    internal Action<float> onUpdateFloat;
    internal Action<Vector2> onUpdateVector2;
    internal Action onComplete;
    Action<object> onCompleteParam;
    object completeParam;

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam = null)
    {
        this.onCompleteParam = onComplete;
        completeParam = onCompleteParam;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate) { onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector2> onUpdate) { onUpdateVector2 = onUpdate; return this; }

    /// <summary>Advances by dt; true when finished.</summary>
    internal bool Tick(float dt)
    {
        if (step == null) step = begin == null ? (r => { }) : begin();
        passed += dt;
        float ratio = duration <= 0f ? 1f : Mathf.Clamp01(passed / duration);
        step(ratio >= 1f ? 1f : LeanTween.Ease(ease, ratio));
        return ratio >= 1f;
    }

    internal void Complete()
    {
        onComplete?.Invoke();
        onCompleteParam?.Invoke(completeParam);
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    // The value between a and b for an eased ratio; exactly b at the end (r == 1).
    static float L(float a, float b, float r) { return r == 1f ? b : a + (b - a) * r; }
    static Vector3 L(Vector3 a, Vector3 b, float r) { return new Vector3(L(a.x, b.x, r), L(a.y, b.y, r), L(a.z, b.z, r)); }

    static LTDescr Add(GameObject target, float time, Func<Action<float>> begin)
    {
        var d = new LTDescr { target = target, hasTarget = (object)target != null, duration = time, begin = begin };
        tweens.Add(d);
        return d;
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(null, delayTime, null).setOnComplete(callback);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(gameObject, time, () =>
        {
            Vector3 from = gameObject.transform.localScale;
            return r => gameObject.transform.localScale = L(from, to, r);
        });
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return Add(gameObject, time, () =>
        {
            Vector3 from = gameObject.transform.position;
            return r => gameObject.transform.position = L(from, to, r);
        });
    }

    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () =>
        {
            Vector3 from = gameObject.transform.position;
            return r => gameObject.transform.position = new Vector3(L(from.x, to, r), from.y, from.z);
        });
    }

    /// <summary>Tweens anchoredPosition.x.</summary>
    public static LTDescr moveX(RectTransform rectTrans, float to, float time)
    {
        return Add(rectTrans.gameObject, time, () =>
        {
            Vector2 from = rectTrans.anchoredPosition;
            return r => rectTrans.anchoredPosition = new Vector2(L(from.x, to, r), rectTrans.anchoredPosition.y);
        });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () =>
        {
            Vector3 from = gameObject.transform.localPosition;
            return r => gameObject.transform.localPosition = new Vector3(from.x, L(from.y, to, r), from.z);
        });
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Add(canvasGroup.gameObject, time, () =>
        {
            float from = canvasGroup.alpha;
            return r => canvasGroup.alpha = L(from, to, r);
        });
    }

    /// <summary>Tweens the colour of the object's SpriteRenderer.</summary>
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        return Add(gameObject, time, () =>
        {
            SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
            if (sr == null) return r => { };
            Color from = sr.color;
            return r => sr.color = new Color(L(from.r, to.r, r), L(from.g, to.g, r), L(from.b, to.b, r), L(from.a, to.a, r));
        });
    }

    public static LTDescr value(float from, float to, float time) { return value(null, from, to, time); }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr d = null;
        d = Add(gameObject, time, () => r => d.onUpdateFloat?.Invoke(L(from, to, r)));
        return d;
    }

    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time)
    {
        LTDescr d = null;
        d = Add(gameObject, time, () => r => d.onUpdateVector2?.Invoke(L(from, to, r)));
        return d;
    }

    /// <summary>Drops every tween on the object; onComplete is sent only when asked for.</summary>
    public static void cancel(GameObject gameObject) { cancel(gameObject, false); }

    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.done || !d.hasTarget || !ReferenceEquals(d.target, gameObject)) continue;
            d.done = true;
            tweens.Remove(d);
            if (callOnComplete) d.Complete();
        }
    }

    /// <summary>One frame of every tween (the engine calls it once a frame).</summary>
    internal static void Update(float dt)
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.done) continue;
            if (d.hasTarget && d.target == null) { d.done = true; tweens.Remove(d); continue; }
            try
            {
                if (!d.Tick(dt)) continue;
                d.done = true;
                tweens.Remove(d);
                d.Complete();
            }
            catch (Exception e)
            {
                d.done = true;
                tweens.Remove(d);
                Debug.LogException(e);
            }
        }
    }

    internal static void Reset() { tweens.Clear(); }

    internal static float Ease(LeanTweenType type, float t)
    {
        const float s = 1.70158f;
        switch (type)
        {
            case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case LeanTweenType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeOutBack: return 1f + (s + 1f) * (t - 1f) * (t - 1f) * (t - 1f) + s * (t - 1f) * (t - 1f);
            case LeanTweenType.easeInBack: return (s + 1f) * t * t * t - s * t * t;
            case LeanTweenType.easeOutBounce: return Bounce(t);
            case LeanTweenType.easeInOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
            default: return t;
        }
    }

    static float Bounce(float t)
    {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }
}

public static class LeanTweenExtensions
{
    public static LTDescr LeanMoveX(this GameObject gameObject, float to, float time) { return LeanTween.moveX(gameObject, to, time); }
}
