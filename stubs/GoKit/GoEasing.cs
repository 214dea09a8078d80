// Stand-in for GoKit's enums and easing (GoKit tween library for Unity by prime31, not served on NuGet): GoEaseType with
// the standard Penner easing curves, GoLoopType, GoUpdateType, GoShakeType, GoTweenState.
using System;

public enum GoEaseType
{
    Linear,
    SineIn,
    SineOut,
    SineInOut,
    QuadIn,
    QuadOut,
    QuadInOut,
    CubicIn,
    CubicOut,
    CubicInOut,
    QuartIn,
    QuartOut,
    QuartInOut,
    QuintIn,
    QuintOut,
    QuintInOut,
    ExpoIn,
    ExpoOut,
    ExpoInOut,
    CircIn,
    CircOut,
    CircInOut,
    ElasticIn,
    ElasticOut,
    ElasticInOut,
    BackIn,
    BackOut,
    BackInOut,
    BounceIn,
    BounceOut,
    BounceInOut
}

public enum GoLoopType
{
    RestartFromBeginning,
    PingPong
}

public enum GoUpdateType
{
    Update,
    LateUpdate,
    FixedUpdate,
    TimeScaleIndependentUpdate
}

[Flags]
public enum GoShakeType
{
    Position = 1 << 0,
    Scale = 1 << 1,
    Eulers = 1 << 2
}

public enum GoTweenState
{
    Running,
    Paused,
    Complete,
    Destroyed
}

internal static class GoEasing
{
    /// <summary>Eased progress for a linear progress t in [0, 1]; 0 maps to 0 and 1 to 1 (back and elastic overshoot between).</summary>
    public static float Ease(GoEaseType type, float t)
    {
        double x = t < 0f ? 0.0 : t > 1f ? 1.0 : t;
        return (float)Evaluate(type, x);
    }

    private static double Evaluate(GoEaseType type, double t)
    {
        const double BackC1 = 1.70158;
        const double BackC2 = BackC1 * 1.525;
        const double BackC3 = BackC1 + 1.0;
        const double ElasticC4 = 2.0 * Math.PI / 3.0;
        const double ElasticC5 = 2.0 * Math.PI / 4.5;

        switch (type)
        {
            case GoEaseType.SineIn: return 1.0 - Math.Cos(t * Math.PI / 2.0);
            case GoEaseType.SineOut: return Math.Sin(t * Math.PI / 2.0);
            case GoEaseType.SineInOut: return -(Math.Cos(Math.PI * t) - 1.0) / 2.0;
            case GoEaseType.QuadIn: return PowerIn(t, 2);
            case GoEaseType.QuadOut: return PowerOut(t, 2);
            case GoEaseType.QuadInOut: return PowerInOut(t, 2);
            case GoEaseType.CubicIn: return PowerIn(t, 3);
            case GoEaseType.CubicOut: return PowerOut(t, 3);
            case GoEaseType.CubicInOut: return PowerInOut(t, 3);
            case GoEaseType.QuartIn: return PowerIn(t, 4);
            case GoEaseType.QuartOut: return PowerOut(t, 4);
            case GoEaseType.QuartInOut: return PowerInOut(t, 4);
            case GoEaseType.QuintIn: return PowerIn(t, 5);
            case GoEaseType.QuintOut: return PowerOut(t, 5);
            case GoEaseType.QuintInOut: return PowerInOut(t, 5);
            case GoEaseType.ExpoIn: return t <= 0.0 ? 0.0 : Math.Pow(2.0, 10.0 * t - 10.0);
            case GoEaseType.ExpoOut: return t >= 1.0 ? 1.0 : 1.0 - Math.Pow(2.0, -10.0 * t);
            case GoEaseType.ExpoInOut:
                if (t <= 0.0 || t >= 1.0)
                {
                    return t;
                }

                return t < 0.5 ? Math.Pow(2.0, 20.0 * t - 10.0) / 2.0 : (2.0 - Math.Pow(2.0, -20.0 * t + 10.0)) / 2.0;
            case GoEaseType.CircIn: return 1.0 - Math.Sqrt(1.0 - t * t);
            case GoEaseType.CircOut: return Math.Sqrt(1.0 - (t - 1.0) * (t - 1.0));
            case GoEaseType.CircInOut:
                return t < 0.5
                    ? (1.0 - Math.Sqrt(1.0 - 4.0 * t * t)) / 2.0
                    : (Math.Sqrt(1.0 - Math.Pow(-2.0 * t + 2.0, 2.0)) + 1.0) / 2.0;
            case GoEaseType.ElasticIn:
                if (t <= 0.0 || t >= 1.0)
                {
                    return t;
                }

                return -Math.Pow(2.0, 10.0 * t - 10.0) * Math.Sin((t * 10.0 - 10.75) * ElasticC4);
            case GoEaseType.ElasticOut:
                if (t <= 0.0 || t >= 1.0)
                {
                    return t;
                }

                return Math.Pow(2.0, -10.0 * t) * Math.Sin((t * 10.0 - 0.75) * ElasticC4) + 1.0;
            case GoEaseType.ElasticInOut:
                if (t <= 0.0 || t >= 1.0)
                {
                    return t;
                }

                return t < 0.5
                    ? -(Math.Pow(2.0, 20.0 * t - 10.0) * Math.Sin((20.0 * t - 11.125) * ElasticC5)) / 2.0
                    : Math.Pow(2.0, -20.0 * t + 10.0) * Math.Sin((20.0 * t - 11.125) * ElasticC5) / 2.0 + 1.0;
            case GoEaseType.BackIn: return BackC3 * t * t * t - BackC1 * t * t;
            case GoEaseType.BackOut: return 1.0 + BackC3 * Math.Pow(t - 1.0, 3.0) + BackC1 * Math.Pow(t - 1.0, 2.0);
            case GoEaseType.BackInOut:
                return t < 0.5
                    ? Math.Pow(2.0 * t, 2.0) * ((BackC2 + 1.0) * 2.0 * t - BackC2) / 2.0
                    : (Math.Pow(2.0 * t - 2.0, 2.0) * ((BackC2 + 1.0) * (t * 2.0 - 2.0) + BackC2) + 2.0) / 2.0;
            case GoEaseType.BounceIn: return 1.0 - BounceOut(1.0 - t);
            case GoEaseType.BounceOut: return BounceOut(t);
            case GoEaseType.BounceInOut:
                return t < 0.5 ? (1.0 - BounceOut(1.0 - 2.0 * t)) / 2.0 : (1.0 + BounceOut(2.0 * t - 1.0)) / 2.0;
            default: return t;
        }
    }

    private static double PowerIn(double t, int power) => Math.Pow(t, power);

    private static double PowerOut(double t, int power) => 1.0 - Math.Pow(1.0 - t, power);

    private static double PowerInOut(double t, int power)
    {
        return t < 0.5 ? Math.Pow(2.0, power - 1) * Math.Pow(t, power) : 1.0 - Math.Pow(-2.0 * t + 2.0, power) / 2.0;
    }

    private static double BounceOut(double t)
    {
        const double N1 = 7.5625;
        const double D1 = 2.75;

        if (t < 1.0 / D1)
        {
            return N1 * t * t;
        }

        if (t < 2.0 / D1)
        {
            t -= 1.5 / D1;
            return N1 * t * t + 0.75;
        }

        if (t < 2.5 / D1)
        {
            t -= 2.25 / D1;
            return N1 * t * t + 0.9375;
        }

        t -= 2.625 / D1;
        return N1 * t * t + 0.984375;
    }
}
