// Stand-in for GoKit's tween collections (GoKit tween library for Unity by prime31, not served on NuGet): GoTweenFlow
// (tweens placed at times on one timeline) and GoTweenChain (tweens one after another). A collection starts paused and
// advances with Go's runner once played; each child advances to the collection's time minus the child's start, so a child
// reads its start values when its turn comes. The collection is as long as its latest-ending child and completes after it.
using System;
using System.Collections.Generic;

public class GoTweenCollectionConfig
{
    public GoUpdateType propertyUpdateType = GoUpdateType.Update;
}

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
    private readonly List<KeyValuePair<float, AbstractGoTween>> items = new List<KeyValuePair<float, AbstractGoTween>>();

    protected AbstractGoTweenCollection(GoTweenCollectionConfig config)
    {
        updateType = (config ?? new GoTweenCollectionConfig()).propertyUpdateType;
        state = GoTweenState.Paused;
        Go.addTween(this);
    }

    protected void Add(float startTime, AbstractGoTween tween)
    {
        if (tween == null)
        {
            return;
        }

        // the collection advances it from now on
        Go.removeTween(tween);
        tween.Owner = this;
        items.Add(new KeyValuePair<float, AbstractGoTween>(startTime, tween));
        duration = Math.Max(duration, startTime + tween.FullDuration);
    }

    public override void destroy()
    {
        base.destroy();
        foreach (KeyValuePair<float, AbstractGoTween> item in items.ToArray())
        {
            item.Value.destroy();
        }
    }

    protected override void Apply(float time, bool finished)
    {
        foreach (KeyValuePair<float, AbstractGoTween> item in items.ToArray())
        {
            if (IsDone)
            {
                return;
            }

            float local = time - item.Key;
            if (local >= 0f && !item.Value.IsDone)
            {
                item.Value.AdvanceTo(local);
            }
        }
    }

    internal override bool HasTarget(object target)
    {
        return items.Exists(item => item.Value.HasTarget(target));
    }

    internal override void DestroyTweensWithTarget(object target)
    {
        foreach (KeyValuePair<float, AbstractGoTween> item in items.ToArray())
        {
            if (item.Value.HasTarget(target) && item.Value is GoTween)
            {
                item.Value.destroy();
            }
            else
            {
                item.Value.DestroyTweensWithTarget(target);
            }
        }
    }
}

public class GoTweenFlow : AbstractGoTweenCollection
{
    public GoTweenFlow() : this(new GoTweenCollectionConfig())
    {
    }

    public GoTweenFlow(GoTweenCollectionConfig config) : base(config)
    {
    }

    public GoTweenFlow insert(float startTime, AbstractGoTween tween)
    {
        Add(startTime, tween);
        return this;
    }
}

public class GoTweenChain : AbstractGoTweenCollection
{
    public GoTweenChain() : this(new GoTweenCollectionConfig())
    {
    }

    public GoTweenChain(GoTweenCollectionConfig config) : base(config)
    {
    }

    public GoTweenChain append(AbstractGoTween tween)
    {
        Add(duration, tween);
        return this;
    }
}
