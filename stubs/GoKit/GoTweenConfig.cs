// Stand-in for GoKit's GoTweenConfig and tween properties (GoKit tween library for Unity by prime31, not served on NuGet).
// A config lists what to tween (a named property or field of the target, found by reflection on any access level, or a
// transform shortcut such as scale/localPosition/rotation/shake) and how (ease, delay, iterations, loop, update type,
// handlers). A config can serve many tweens: each tween makes its own property instances and reads the start values from
// its target when it begins.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Random = System.Random;

public class GoTweenConfig
{
    internal readonly List<Func<GoTweenProperty>> propertyFactories = new List<Func<GoTweenProperty>>();

    public float delay;
    public int iterations = 1;
    public GoLoopType loopType = GoLoopType.RestartFromBeginning;
    public GoEaseType easeType = GoEaseType.Linear;
    public GoUpdateType propertyUpdateType = GoUpdateType.Update;
    public bool isFrom;
    public Action<AbstractGoTween> onUpdateHandler;
    public Action<AbstractGoTween> onCompleteHandler;

    // Target properties by name ////

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        return Add(() => new GoTweenProperty.Float(propertyName, endValue, isRelative));
    }

    public GoTweenConfig intProp(string propertyName, int endValue, bool isRelative = false)
    {
        return Add(() => new GoTweenProperty.Int(propertyName, endValue, isRelative));
    }

    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false)
    {
        return Add(() => new GoTweenProperty.Vector2Value(propertyName, endValue, isRelative));
    }

    public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false)
    {
        return Add(() => new GoTweenProperty.Vector3Value(propertyName, endValue, isRelative));
    }

    // Transform shortcuts ////

    public GoTweenConfig scale(float endValue, bool isRelative = false)
    {
        return scale(new Vector3(endValue, endValue, endValue), isRelative);
    }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
    {
        return vector3Prop("localScale", endValue, isRelative);
    }

    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
    {
        return vector3Prop("localPosition", endValue, isRelative);
    }

    public GoTweenConfig anchoredPosition(Vector2 endValue, bool isRelative = false)
    {
        return vector2Prop("anchoredPosition", endValue, isRelative);
    }

    // Euler angles, interpolated as numbers so that 0 -> 360 makes a whole turn.
    public GoTweenConfig rotation(Vector3 endValue, bool isRelative = false)
    {
        return vector3Prop("eulerAngles", endValue, isRelative);
    }

    public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false)
    {
        return Add(() => new GoTweenProperty.Rotation("localRotation", endValue, isRelative));
    }

    public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position)
    {
        return Add(() => new GoTweenProperty.Shake(shakeMagnitude, shakeType));
    }

    // Settings ////

    public GoTweenConfig setDelay(float seconds)
    {
        delay = seconds;
        return this;
    }

    public GoTweenConfig setIterations(int iterations)
    {
        this.iterations = iterations;
        return this;
    }

    public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    public GoTweenConfig setUpdateType(GoUpdateType updateType)
    {
        propertyUpdateType = updateType;
        return this;
    }

    public GoTweenConfig onUpdate(Action<AbstractGoTween> onUpdate)
    {
        onUpdateHandler = onUpdate;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteHandler = onComplete;
        return this;
    }

    private GoTweenConfig Add(Func<GoTweenProperty> factory)
    {
        propertyFactories.Add(factory);
        return this;
    }
}

/// <summary>One tweened value of one tween: reads its start when the tween begins, then sets start..end by eased progress.</summary>
internal abstract class GoTweenProperty
{
    private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private static readonly Dictionary<(Type, string), MemberInfo> memberCache = new Dictionary<(Type, string), MemberInfo>();

    protected readonly string name;
    protected readonly bool isRelative;
    private MemberInfo member;

    protected GoTweenProperty(string name, bool isRelative)
    {
        this.name = name;
        this.isRelative = isRelative;
    }

    /// <summary>Reads the start value from the target; false when the target has no such member.</summary>
    public abstract bool Prepare(object target, bool isFrom);

    /// <summary>Sets the value for eased progress (0 = start, 1 = end).</summary>
    public abstract void Apply(object target, float eased);

    protected bool Bind(object target)
    {
        Type type = target.GetType();
        lock (memberCache)
        {
            if (!memberCache.TryGetValue((type, name), out member))
            {
                member = FindMember(type, name);
                memberCache[(type, name)] = member;
            }
        }

        if (member == null)
        {
            Debug.LogError($"[GoTweenProperty.Bind] {type.Name} has no property or field {name}");
        }

        return member != null;
    }

    protected object Get(object target)
    {
        return member is PropertyInfo property ? property.GetValue(target) : ((FieldInfo)member).GetValue(target);
    }

    protected void Set(object target, object value)
    {
        if (member is PropertyInfo property)
        {
            property.SetValue(target, value);
        }
        else
        {
            ((FieldInfo)member).SetValue(target, value);
        }
    }

    private static MemberInfo FindMember(Type type, string memberName)
    {
        for (Type current = type; current != null; current = current.BaseType)
        {
            PropertyInfo property = current.GetProperty(memberName, AnyInstance);
            if (property != null && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
            {
                return property;
            }

            FieldInfo field = current.GetField(memberName, AnyInstance);
            if (field != null && !field.IsInitOnly)
            {
                return field;
            }
        }

        return null;
    }

    private static float Lerp(float a, float b, float t) => a + (b - a) * t;

    // Kinds ////

    internal sealed class Float : GoTweenProperty
    {
        private readonly float value;
        private float start;
        private float end;

        public Float(string name, float value, bool isRelative) : base(name, isRelative)
        {
            this.value = value;
        }

        public override bool Prepare(object target, bool isFrom)
        {
            if (!Bind(target))
            {
                return false;
            }

            float current = Convert.ToSingle(Get(target));
            float other = isRelative ? current + value : value;
            start = isFrom ? other : current;
            end = isFrom ? current : other;
            return true;
        }

        public override void Apply(object target, float eased) => Set(target, Lerp(start, end, eased));
    }

    internal sealed class Int : GoTweenProperty
    {
        private readonly int value;
        private int start;
        private int end;

        public Int(string name, int value, bool isRelative) : base(name, isRelative)
        {
            this.value = value;
        }

        public override bool Prepare(object target, bool isFrom)
        {
            if (!Bind(target))
            {
                return false;
            }

            int current = Convert.ToInt32(Get(target));
            int other = isRelative ? current + value : value;
            start = isFrom ? other : current;
            end = isFrom ? current : other;
            return true;
        }

        public override void Apply(object target, float eased) => Set(target, (int)Math.Round(Lerp(start, end, eased)));
    }

    internal sealed class Vector2Value : GoTweenProperty
    {
        private readonly Vector2 value;
        private Vector2 start;
        private Vector2 end;

        public Vector2Value(string name, Vector2 value, bool isRelative) : base(name, isRelative)
        {
            this.value = value;
        }

        public override bool Prepare(object target, bool isFrom)
        {
            if (!Bind(target))
            {
                return false;
            }

            var current = (Vector2)Get(target);
            Vector2 other = isRelative ? new Vector2(current.x + value.x, current.y + value.y) : value;
            start = isFrom ? other : current;
            end = isFrom ? current : other;
            return true;
        }

        public override void Apply(object target, float eased)
        {
            Set(target, new Vector2(Lerp(start.x, end.x, eased), Lerp(start.y, end.y, eased)));
        }
    }

    internal sealed class Vector3Value : GoTweenProperty
    {
        private readonly Vector3 value;
        private Vector3 start;
        private Vector3 end;

        public Vector3Value(string name, Vector3 value, bool isRelative) : base(name, isRelative)
        {
            this.value = value;
        }

        public override bool Prepare(object target, bool isFrom)
        {
            if (!Bind(target))
            {
                return false;
            }

            var current = (Vector3)Get(target);
            Vector3 other = isRelative ? new Vector3(current.x + value.x, current.y + value.y, current.z + value.z) : value;
            start = isFrom ? other : current;
            end = isFrom ? current : other;
            return true;
        }

        public override void Apply(object target, float eased)
        {
            Set(target, new Vector3(Lerp(start.x, end.x, eased), Lerp(start.y, end.y, eased), Lerp(start.z, end.z, eased)));
        }
    }

    // Quaternion, spherically interpolated; relative means "end = start * value".
    internal sealed class Rotation : GoTweenProperty
    {
        private readonly Quaternion value;
        private Quaternion start;
        private Quaternion end;

        public Rotation(string name, Quaternion value, bool isRelative) : base(name, isRelative)
        {
            this.value = value;
        }

        public override bool Prepare(object target, bool isFrom)
        {
            if (!Bind(target))
            {
                return false;
            }

            var current = (Quaternion)Get(target);
            Quaternion other = isRelative ? Multiply(current, value) : value;
            start = isFrom ? other : current;
            end = isFrom ? current : other;
            return true;
        }

        public override void Apply(object target, float eased) => Set(target, Slerp(start, end, eased));

        private static Quaternion Multiply(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        private static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            double dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            double sign = 1.0;
            if (dot < 0.0)
            {
                dot = -dot;
                sign = -1.0;
            }

            double wa;
            double wb;
            if (dot > 0.9995)
            {
                wa = 1.0 - t;
                wb = t;
            }
            else
            {
                double theta = Math.Acos(dot);
                double sinTheta = Math.Sin(theta);
                wa = Math.Sin((1.0 - t) * theta) / sinTheta;
                wb = Math.Sin(t * theta) / sinTheta;
            }

            wb *= sign;
            double x = wa * a.x + wb * b.x;
            double y = wa * a.y + wb * b.y;
            double z = wa * a.z + wb * b.z;
            double w = wa * a.w + wb * b.w;
            double length = Math.Sqrt(x * x + y * y + z * z + w * w);
            if (length < 1e-9)
            {
                return b;
            }

            return new Quaternion((float)(x / length), (float)(y / length), (float)(z / length), (float)(w / length));
        }
    }

    // Random offsets around the transform's own values, fading out with the eased progress, back to them at the end.
    internal sealed class Shake : GoTweenProperty
    {
        private static readonly Random random = new Random();
        private readonly Vector3 magnitude;
        private readonly GoShakeType shakeType;
        private Transform transform;
        private Vector3 originalPosition;
        private Vector3 originalScale;
        private Vector3 originalEulers;

        public Shake(Vector3 magnitude, GoShakeType shakeType) : base("shake", false)
        {
            this.magnitude = magnitude;
            this.shakeType = shakeType;
        }

        public override bool Prepare(object target, bool isFrom)
        {
            transform = target as Transform ?? (target as Component)?.transform ?? (target as GameObject)?.transform;
            if (transform == null)
            {
                Debug.LogError("[GoTweenProperty.Shake] shake needs a Transform, Component or GameObject target");
                return false;
            }

            originalPosition = transform.localPosition;
            originalScale = transform.localScale;
            originalEulers = transform.localEulerAngles;
            return true;
        }

        public override void Apply(object target, float eased)
        {
            float strength = 1f - eased;
            if ((shakeType & GoShakeType.Position) != 0)
            {
                transform.localPosition = Offset(originalPosition, strength);
            }

            if ((shakeType & GoShakeType.Scale) != 0)
            {
                transform.localScale = Offset(originalScale, strength);
            }

            if ((shakeType & GoShakeType.Eulers) != 0)
            {
                transform.localEulerAngles = Offset(originalEulers, strength);
            }
        }

        private Vector3 Offset(Vector3 origin, float strength)
        {
            if (strength <= 0f)
            {
                return origin;
            }

            lock (random)
            {
                return new Vector3(
                    origin.x + (float)(random.NextDouble() * 2.0 - 1.0) * magnitude.x * strength,
                    origin.y + (float)(random.NextDouble() * 2.0 - 1.0) * magnitude.y * strength,
                    origin.z + (float)(random.NextDouble() * 2.0 - 1.0) * magnitude.z * strength);
            }
        }
    }
}
