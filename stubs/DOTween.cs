// Stand-in for DOTween (DG.Tweening): tweens, held by an object of the scene, advance by Time.deltaTime each frame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening;

public enum Ease { OutQuad, OutBack }
public enum RotateMode { Fast }

public abstract class Tween
{
    internal Tween() => DOTween.Running.Add(this);
    readonly TaskCompletionSource<bool> completed = new();
    public Task AsyncWaitForCompletion() => completed.Task;

    // Advances the tween; true once it has ended.
    internal bool Step(float deltaTime) => Advance(deltaTime) && completed.TrySetResult(true);
    protected abstract bool Advance(float deltaTime);
}

public class Tweener(Func<dynamic> get, Action<dynamic> set, dynamic end, float duration) : Tween
{
    dynamic start;
    bool from, relative, started;
    float elapsed, overshoot;
    Ease ease = Ease.OutQuad;

    // Starts at value and ends at the current value.
    public Tweener From(dynamic value) { from = true; start = value; return this; }
    // The end value is added to the start.
    public Tweener SetRelative() { relative = true; return this; }
    public Tweener SetEase(Ease ease, float overshoot) { this.ease = ease; this.overshoot = overshoot; return this; }

    protected override bool Advance(float deltaTime)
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
        set(t < 1 ? start + (end - start) * Eased(t) : end);
        return !(t < 1);
    }

    float Eased(float t) => ease == Ease.OutBack
        ? 1 + (overshoot + 1) * MathF.Pow(t - 1, 3) + overshoot * MathF.Pow(t - 1, 2)
        : 1 - (1 - t) * (1 - t);
}

// Plays its tweens one after another.
public class Sequence : Tween
{
    readonly Queue<Tween> parts = new();

    public Sequence Append(Tween tween)
    {
        DOTween.Running.Remove(tween);
        parts.Enqueue(tween);
        return this;
    }

    protected override bool Advance(float deltaTime)
    {
        // The whole step goes to the current tween and any time past its end is dropped, so each
        // part ends on a frame boundary; DOTween's Sequence keeps one timeline and carries that
        // time into the next part.
        if (parts.Count > 0 && parts.Peek().Step(deltaTime)) parts.Dequeue();
        return parts.Count == 0;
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
                if (tween.Step(Time.deltaTime)) tweens.Remove(tween);
        }
    }

    static Runner runner;

    // The current scene's tweens, dropped with the runner's object by a new scene.
    internal static List<Tween> Running
    {
        get
        {
            if (runner == null || !GameObject.all.Contains(runner.gameObject))
                runner = new GameObject("[DOTween]").AddComponent<Runner>();
            return runner.tweens;
        }
    }

    public static Sequence Sequence() => new();
}

public static class ShortcutExtensions
{
    public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
        new(() => target.localPosition.y, v => target.localPosition = new Vector3(target.localPosition.x, v, target.localPosition.z), endValue, duration);

    public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration) =>
        new(() => target.localPosition.z, v => target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, v), endValue, duration);

    /// <summary>
    /// The stub starts from localScale.x and sets all three axes to one value; DOTween tweens each
    /// axis from its own current scale.
    /// </summary>
    public static Tweener DOScale(this Transform target, float endValue, float duration) =>
        new(() => target.localScale.x, v => target.localScale = Vector3.one * v, endValue, duration);

    public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode) =>
        new(() => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration);

    public static Tweener DOColor(this Material target, Color endValue, float duration) =>
        new(() => target.color, v => target.color = v, endValue, duration);

    public static Tweener DOColor(this Image target, Color endValue, float duration) =>
        new(() => target.color, v => target.color = v, endValue, duration);
}
