// Stand-in for GoKit's AbstractGoTween and GoTween (GoKit tween library for Unity by prime31, not served on NuGet).
// A tween's timeline is its delay, then `iterations` runs of `duration` seconds (-1: endless), each restarting or going
// back (ping-pong). When its time first passes the delay it reads its start values and raises onBegin; every advance sets
// the target's values by the eased progress and raises onUpdate; at the end it sets the final values, raises onComplete
// and is done. Tweens made with Go.to advance every frame (Go's runner); a tween inserted in a flow or chain advances
// with it. A tween whose target is a destroyed Unity object destroys itself.
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public abstract class AbstractGoTween
{
    protected Action<AbstractGoTween> onBegin;
    protected Action<AbstractGoTween> onUpdate;
    protected Action<AbstractGoTween> onComplete;
    private bool begun;

    public GoTweenState state { get; protected set; } = GoTweenState.Paused;

    /// <summary>Length of one iteration, in seconds.</summary>
    public float duration { get; protected set; }

    public float delay { get; protected set; }
    public int iterations { get; protected set; } = 1;
    public GoLoopType loopType { get; protected set; }
    public GoUpdateType updateType { get; protected set; }
    public bool autoRemoveOnComplete { get; set; } = true;

    /// <summary>Time since the tween started, its delay included.</summary>
    public float totalElapsedTime { get; protected set; }

    /// <summary>All iterations, without the delay (infinity for endless tweens).</summary>
    public float totalDuration => iterations < 0 ? float.PositiveInfinity : duration * iterations;

    internal float FullDuration => delay + totalDuration;

    // the collection that advances this tween, if any
    internal AbstractGoTween Owner { get; set; }

    internal bool IsDone => state == GoTweenState.Complete || state == GoTweenState.Destroyed;

    // Public methods ////

    public void setOnBeginHandler(Action<AbstractGoTween> onBegin)
    {
        this.onBegin = onBegin;
    }

    public void setOnUpdateHandler(Action<AbstractGoTween> onUpdate)
    {
        this.onUpdate = onUpdate;
    }

    public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
    {
        this.onComplete = onComplete;
    }

    public virtual void play()
    {
        if (IsDone)
        {
            return;
        }

        state = GoTweenState.Running;
        if (Owner == null)
        {
            Go.addTween(this);
        }
    }

    public virtual void destroy()
    {
        state = GoTweenState.Destroyed;
        Go.removeTween(this);
    }

    /// <summary>Jumps to the end: final values set, onComplete raised.</summary>
    public void complete()
    {
        if (!IsDone && !float.IsInfinity(FullDuration))
        {
            AdvanceTo(FullDuration);
        }
    }

    /// <summary>Moves the tween to a time of its timeline (delay included), raising what it passes.</summary>
    public void goTo(float time)
    {
        if (!IsDone)
        {
            AdvanceTo(Math.Max(0f, time));
        }
    }

    public void goToAndPlay(float time)
    {
        goTo(time);
        play();
    }

    // Advancing ////

    internal void Update(float deltaTime)
    {
        AdvanceTo(totalElapsedTime + deltaTime);
    }

    internal void AdvanceTo(float time)
    {
        if (IsDone)
        {
            return;
        }

        if (!IsTargetAlive())
        {
            destroy();
            return;
        }

        totalElapsedTime = time;
        float local = time - delay;
        if (local < 0f)
        {
            return;
        }

        if (!begun)
        {
            begun = true;
            OnBegin();
            onBegin?.Invoke(this);
            if (IsDone)
            {
                return;
            }
        }

        bool finished = local >= totalDuration;
        Apply(finished ? totalDuration : local, finished);
        if (IsDone)
        {
            return;
        }

        onUpdate?.Invoke(this);
        if (finished && !IsDone)
        {
            state = GoTweenState.Complete;
            onComplete?.Invoke(this);
        }
    }

    /// <summary>Called once, when the time first passes the delay.</summary>
    protected virtual void OnBegin()
    {
    }

    /// <summary>Sets the state for a time in [0, totalDuration] after the delay.</summary>
    protected abstract void Apply(float time, bool finished);

    protected virtual bool IsTargetAlive() => true;

    /// <summary>Progress in [0, 1] within the iteration reached at the given time, ping-pong folded.</summary>
    protected float IterationProgress(float time, bool finished)
    {
        if (duration <= 0f)
        {
            return PingPongEnd();
        }

        int iteration = (int)Math.Floor(time / duration);
        float within = time - iteration * duration;
        if (finished || (iterations >= 0 && iteration >= iterations))
        {
            return PingPongEnd();
        }

        float progress = within / duration;
        return loopType == GoLoopType.PingPong && iteration % 2 == 1 ? 1f - progress : progress;
    }

    // where a finished tween rests: the end, or back at the start after an even number of ping-pong runs
    private float PingPongEnd()
    {
        return loopType == GoLoopType.PingPong && iterations > 0 && iterations % 2 == 0 ? 0f : 1f;
    }

    internal virtual bool HasTarget(object target) => false;

    internal virtual void DestroyTweensWithTarget(object target)
    {
    }
}

public class GoTween : AbstractGoTween
{
    private readonly GoTweenConfig config;
    private readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        this.target = target;
        this.duration = duration;
        this.config = config ?? new GoTweenConfig();
        delay = this.config.delay;
        iterations = this.config.iterations == 0 ? 1 : this.config.iterations;
        loopType = this.config.loopType;
        easeType = this.config.easeType;
        updateType = this.config.propertyUpdateType;
        this.onUpdate = this.config.onUpdateHandler;
        this.onComplete = onComplete ?? this.config.onCompleteHandler;
    }

    public object target { get; }

    public GoEaseType easeType { get; set; }

    protected override void OnBegin()
    {
        foreach (Func<GoTweenProperty> factory in config.propertyFactories)
        {
            GoTweenProperty property = factory();
            if (property.Prepare(target, config.isFrom))
            {
                properties.Add(property);
            }
        }
    }

    protected override void Apply(float time, bool finished)
    {
        float eased = GoEasing.Ease(easeType, IterationProgress(time, finished));
        foreach (GoTweenProperty property in properties)
        {
            property.Apply(target, eased);
        }
    }

    protected override bool IsTargetAlive()
    {
        // Unity's == answers true for a destroyed object; a tween given no target has nothing to move
        return target != null && (!(target is Object unityObject) || unityObject != null);
    }

    internal override bool HasTarget(object target) => ReferenceEquals(this.target, target);
}
