// Stand-in for GoKit's Go (GoKit tween library for Unity by prime31, not served on NuGet): starts tweens and advances the
// running ones every frame. Like the library, it makes a hidden GameObject (kept across scene loads) with a runner
// MonoBehaviour the first time a tween starts; the runner's Update/LateUpdate/FixedUpdate advance the tweens of each
// update type by the frame's (scaled or unscaled) delta time.
using System.Collections.Generic;
using UnityEngine;

public static class Go
{
    private static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
    private static GoKitRunner runner;

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        tween.play();
        return tween;
    }

    public static void killAllTweensWithTarget(object target)
    {
        foreach (AbstractGoTween tween in tweens.ToArray())
        {
            if (tween is GoTween && tween.HasTarget(target))
            {
                tween.destroy();
            }
            else
            {
                tween.DestroyTweensWithTarget(target);
            }
        }
    }

    internal static void addTween(AbstractGoTween tween)
    {
        EnsureRunner();
        if (!tweens.Contains(tween))
        {
            tweens.Add(tween);
        }
    }

    internal static void removeTween(AbstractGoTween tween)
    {
        tweens.Remove(tween);
    }

    internal static void Advance(GoUpdateType updateType, float deltaTime)
    {
        foreach (AbstractGoTween tween in tweens.ToArray())
        {
            if (tween.state == GoTweenState.Running && tween.updateType == updateType)
            {
                tween.Update(deltaTime);
            }

            if (tween.state == GoTweenState.Destroyed || (tween.state == GoTweenState.Complete && tween.autoRemoveOnComplete))
            {
                tweens.Remove(tween);
            }
        }
    }

    internal static void Clear()
    {
        tweens.Clear();
    }

    private static void EnsureRunner()
    {
        if (runner != null)
        {
            return;
        }

        var gameObject = new GameObject("GoKit") { hideFlags = HideFlags.HideAndDontSave };
        Object.DontDestroyOnLoad(gameObject);
        runner = gameObject.AddComponent<GoKitRunner>();
    }
}

internal sealed class GoKitRunner : MonoBehaviour
{
    private void Update()
    {
        Go.Advance(GoUpdateType.Update, Time.deltaTime);
        Go.Advance(GoUpdateType.TimeScaleIndependentUpdate, Time.unscaledDeltaTime);
    }

    private void LateUpdate()
    {
        Go.Advance(GoUpdateType.LateUpdate, Time.deltaTime);
    }

    private void FixedUpdate()
    {
        Go.Advance(GoUpdateType.FixedUpdate, Time.fixedDeltaTime);
    }

    private void OnDestroy()
    {
        // the engine was torn down: the tweens went with their targets
        Go.Clear();
    }
}
