// Stand-in for the LeanTween asset (not available here): value, move, scale, rotate and alpha tweens that run on the
// frame loop (after LateUpdate), with delays, easing, speed, unscaled time, onUpdate/onComplete and cancel.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    linear, easeOutQuad, easeInQuad, easeInOutQuad, easeOutCubic, easeInOutCubic,
    easeInOutSine, easePunch, easeShake
}

public class LTDescr
{
    internal enum Kind { Value, MoveLocal, Scale, ScaleX, RotateZ, Alpha }

    static int nextId = 1;

    internal readonly Kind kind;
    internal readonly GameObject target;
    internal readonly bool hasTarget;
    internal Vector3 from, to;
    internal bool fromSet;
    internal float time;
    internal float passed;
    internal float speed = -1f;
    internal bool useUnscaledTime;
    internal bool started;
    internal bool alive = true;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action<float> onUpdateFloat;
    internal Action<Vector2> onUpdateVector2;
    internal Action<Vector3> onUpdateVector3;
    internal Action onComplete;

    public int id { get; }
    public float delay { get; set; }

    internal LTDescr(Kind kind, GameObject target, bool hasTarget, Vector3 to, float time)
    {
        id = nextId++;
        this.kind = kind;
        this.target = target;
        this.hasTarget = hasTarget;
        this.to = to;
        this.time = time;
    }

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setEaseInOutSine() => setEase(LeanTweenType.easeInOutSine);
    public LTDescr setEaseInOutCubic() => setEase(LeanTweenType.easeInOutCubic);
    public LTDescr setEaseOutCubic() => setEase(LeanTweenType.easeOutCubic);
    public LTDescr setEaseInQuad() => setEase(LeanTweenType.easeInQuad);
    public LTDescr setEaseOutQuad() => setEase(LeanTweenType.easeOutQuad);
    public LTDescr setEasePunch() => setEase(LeanTweenType.easePunch);
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setIgnoreTimeScale(bool useUnScaledTime) { useUnscaledTime = useUnScaledTime; return this; }
    /// Units per second: the duration becomes the distance between the start and end values divided by the speed.
    public LTDescr setSpeed(float speed) { this.speed = speed; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector3> onUpdate) { onUpdateVector3 = onUpdate; return this; }
    public LTDescr setOnUpdateVector2(Action<Vector2> onUpdate) { onUpdateVector2 = onUpdate; return this; }
    public LTDescr setOnUpdateVector3(Action<Vector3> onUpdate) { onUpdateVector3 = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    /// The target's current value of the tweened property (the start of a move/scale/rotate/alpha tween).
    internal Vector3 Current()
    {
        Transform t = target.transform;
        switch (kind)
        {
            case Kind.MoveLocal: return t.localPosition;
            case Kind.Scale: return t.localScale;
            case Kind.ScaleX: return new Vector3(t.localScale.x, 0, 0);
            case Kind.RotateZ: return new Vector3(t.localEulerAngles.z, 0, 0);
            case Kind.Alpha:
                SpriteRenderer sr = target.GetComponent<SpriteRenderer>();
                return new Vector3(sr != null ? sr.color.a : 1f, 0, 0);
            default: return from;
        }
    }

    internal void Apply(Vector3 v)
    {
        if (kind == Kind.Value) return;
        Transform t = target.transform;
        switch (kind)
        {
            case Kind.MoveLocal: t.localPosition = v; break;
            case Kind.Scale: t.localScale = v; break;
            case Kind.ScaleX: t.localScale = new Vector3(v.x, t.localScale.y, t.localScale.z); break;
            case Kind.RotateZ:
                Vector3 e = t.localEulerAngles;
                t.localEulerAngles = new Vector3(e.x, e.y, v.x);
                break;
            case Kind.Alpha:
                foreach (SpriteRenderer sr in target.GetComponentsInChildren<SpriteRenderer>())
                {
                    Color c = sr.color;
                    c.a = v.x;
                    sr.color = c;
                }
                break;
        }
    }

    internal void Notify(Vector3 v)
    {
        onUpdateFloat?.Invoke(v.x);
        onUpdateVector2?.Invoke(new Vector2(v.x, v.y));
        onUpdateVector3?.Invoke(v);
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static bool hooked;

    static LeanTween()
    {
        Engine.resetHooks.Add(() => { tweens.Clear(); hooked = false; });
    }

    static LTDescr Add(LTDescr d)
    {
        tweens.Add(d);
        if (!hooked)
        {
            hooked = true;
            Engine.frameEndHooks.Add(Update);
        }
        return d;
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time) =>
        Add(new LTDescr(LTDescr.Kind.Value, gameObject, true, new Vector3(to, 0, 0), time) { from = new Vector3(from, 0, 0), fromSet = true });
    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time) =>
        Add(new LTDescr(LTDescr.Kind.Value, gameObject, true, to, time) { from = from, fromSet = true });
    public static LTDescr value(GameObject gameObject, Vector3 from, Vector3 to, float time) =>
        Add(new LTDescr(LTDescr.Kind.Value, gameObject, true, to, time) { from = from, fromSet = true });
    public static LTDescr value(float from, float to, float time) =>
        Add(new LTDescr(LTDescr.Kind.Value, null, false, new Vector3(to, 0, 0), time) { from = new Vector3(from, 0, 0), fromSet = true });

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) => Add(new LTDescr(LTDescr.Kind.MoveLocal, gameObject, true, to, time));
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => Add(new LTDescr(LTDescr.Kind.Scale, gameObject, true, to, time));
    public static LTDescr scaleX(GameObject gameObject, float to, float time) => Add(new LTDescr(LTDescr.Kind.ScaleX, gameObject, true, new Vector3(to, 0, 0), time));
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) => Add(new LTDescr(LTDescr.Kind.RotateZ, gameObject, true, new Vector3(to, 0, 0), time));
    public static LTDescr alpha(GameObject gameObject, float to, float time) => Add(new LTDescr(LTDescr.Kind.Alpha, gameObject, true, new Vector3(to, 0, 0), time));

    /// Stops every tween of the object; their onComplete is not called.
    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr d in tweens.ToArray())
            if (d.hasTarget && ReferenceEquals(d.target, gameObject)) { d.alive = false; tweens.Remove(d); }
    }

    public static void cancel(GameObject gameObject, int uniqueId)
    {
        foreach (LTDescr d in tweens.ToArray())
            if (d.id == uniqueId && ReferenceEquals(d.target, gameObject)) { d.alive = false; tweens.Remove(d); }
    }

    static void Update()
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (!d.alive) continue;
            if (d.hasTarget && d.target == null) { d.alive = false; tweens.Remove(d); continue; }
            d.passed += d.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (d.passed < d.delay) continue;
            if (!d.started)
            {
                d.started = true;
                if (!d.fromSet) { d.from = d.Current(); d.fromSet = true; }
                if (d.speed > 0) d.time = Vector3.Distance(d.from, d.to) / d.speed;
            }
            float ratio = d.time <= 0 ? 1f : Mathf.Clamp01((d.passed - d.delay) / d.time);
            float k = Ease(d.ease, ratio);
            Vector3 v = d.from + (d.to - d.from) * k;
            d.Apply(v);
            d.Notify(v);
            if (ratio >= 1f && d.alive)
            {
                d.alive = false;
                tweens.Remove(d);
                d.onComplete?.Invoke();
            }
        }
    }

    /// Punch and shake go out towards the end value and come back to the start.
    static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case LeanTweenType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
            case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case LeanTweenType.easePunch: return t >= 1f ? 0f : Mathf.Sin(t * Mathf.PI * 3f) * (1f - t);
            case LeanTweenType.easeShake: return t >= 1f ? 0f : Mathf.Sin(t * Mathf.PI * 6f) * (1f - t);
            default: return t;
        }
    }
}
