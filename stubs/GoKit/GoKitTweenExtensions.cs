// Stand-in for GoKit's GoKitTweenExtensions (GoKit tween library for Unity by prime31, not served on NuGet): Transform
// shortcuts that start a tween at once (Go.to) on the transform's scale, position or local position, or shake it.
using UnityEngine;

public static class GoKitTweenExtensions
{
    public static GoTween scaleTo(this Transform self, float duration, float endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().scale(endValue, isRelative));
    }

    public static GoTween scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().scale(endValue, isRelative));
    }

    // From startValue back to the scale the transform has when the tween begins.
    public static GoTween scaleFrom(this Transform self, float duration, Vector3 startValue, bool isRelative = false)
    {
        var config = new GoTweenConfig().scale(startValue, isRelative);
        config.isFrom = true;
        return Go.to(self, duration, config);
    }

    public static GoTween positionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().vector3Prop("position", endValue, isRelative));
    }

    public static GoTween localPositionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().localPosition(endValue, isRelative));
    }

    public static GoTween shake(this Transform self, float duration, Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position)
    {
        return Go.to(self, duration, new GoTweenConfig().shake(shakeMagnitude, shakeType));
    }
}
