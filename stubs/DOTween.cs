// Stand-in for DOTween (DG.Tweening): a small replacement holding only what the game's scripts call. Tweens
// advance by Time.deltaTime in the engine stand-in's frames, held by an object of the scene, and set their exact
// end value on their last frame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening;

public enum Ease { OutQuad, OutBack }
public enum RotateMode { Fast }

public class Tween
{
    internal readonly TaskCompletionSource<bool> completed = new();
    public Task AsyncWaitForCompletion() => completed.Task;

    // Advances the tween; true once it has ended.
    internal virtual bool Step(float deltaTime) => true;
}

public class Tweener : Tween
{
    readonly Func<dynamic> get;
    readonly Action<dynamic> set;
    readonly float duration;
    dynamic start, end;
    bool from, relative, started;
    float elapsed, overshoot;
    Ease ease = Ease.OutQuad;

    internal Tweener(Func<dynamic> get, Action<dynamic> set, dynamic end, float duration)
    {
        this.get = get;
        this.set = set;
        this.end = end;
        this.duration = duration;
        DOTween.Running.Add(this);
    }

    /// <summary>Starts at value and ends at the current value.</summary>
    public Tweener From(dynamic value) { from = true; start = value; return this; }
    /// <summary>The end value is added to the start.</summary>
    public Tweener SetRelative() { relative = true; return this; }
    public Tweener SetEase(Ease ease, float overshoot) { this.ease = ease; this.overshoot = overshoot; return this; }

    internal override bool Step(float deltaTime)
    {
        if (!started)
        {
            started = true;
            if (from) end = get();
            else start = get();
            if (relative) end = start + end;
        }
        elapsed += deltaTime;
        float t = Math.Min(1, elapsed / duration);
        if (t < 1)
        {
            set(start + (end - start) * Eased(t));
            return false;
        }
        set(end);
        completed.TrySetResult(true);
        return true;
    }

    float Eased(float t) => ease == Ease.OutBack
        ? 1 + (overshoot + 1) * MathF.Pow(t - 1, 3) + overshoot * MathF.Pow(t - 1, 2)
        : 1 - (1 - t) * (1 - t);
}

/// <summary>Plays its tweens one after another.</summary>
public class Sequence : Tween
{
    readonly Queue<Tween> parts = new();

    public Sequence Append(Tween tween)
    {
        DOTween.Running.Remove(tween);
        parts.Enqueue(tween);
        return this;
    }

    internal override bool Step(float deltaTime)
    {
        if (parts.Count > 0 && parts.Peek().Step(deltaTime)) parts.Dequeue();
        if (parts.Count > 0) return false;
        completed.TrySetResult(true);
        return true;
    }
}

public static class DOTween
{
    class Runner : MonoBehaviour
    {
        internal readonly List<Tween> tweens = new();

        void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                if (tween.Step(Time.deltaTime)) tweens.Remove(tween);
            }
        }
    }

    static Runner runner;

    // The tweens of the current scene: a new scene drops the runner's object and them with it.
    internal static List<Tween> Running
    {
        get
        {
            if (runner == null || !GameObject.all.Contains(runner.gameObject))
            {
                runner = new GameObject("[DOTween]").AddComponent<Runner>();
            }
            return runner.tweens;
        }
    }

    public static Sequence Sequence()
    {
        var sequence = new Sequence();
        Running.Add(sequence);
        return sequence;
    }
}

public static class ShortcutExtensions
{
    public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
        new Tweener(() => target.localPosition.y, v => target.localPosition = new Vector3(target.localPosition.x, v, target.localPosition.z), endValue, duration);

    public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration) =>
        new Tweener(() => target.localPosition.z, v => target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, v), endValue, duration);

    public static Tweener DOScale(this Transform target, float endValue, float duration) =>
        new Tweener(() => target.localScale.x, v => target.localScale = Vector3.one * v, endValue, duration);

    public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
    {
        // Fast: the shortest way between the rotations.
        Quaternion from = target.localRotation, to = Quaternion.Euler(endValue);
        return new Tweener(() => 0f, t => target.localRotation = Quaternion.Slerp(from, to, t), 1f, duration);
    }

    public static Tweener DOColor(this Material target, Color endValue, float duration) =>
        new Tweener(() => target.color, v => target.color = v, endValue, duration);

    public static Tweener DOColor(this Image target, Color endValue, float duration) =>
        new Tweener(() => target.color, v => target.color = v, endValue, duration);
}
