/*
 * Holds one deserialized level modifier: a type, a target id, a property name, and arrays of int,
 * float and bool values. It has no methods and resolves no references.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMLevelModifier
    {
        [DataMember] public string Id;

        [DataMember] public string Type;

        [DataMember] public string TargetId;
        [DataMember] public string Property;

        [DataMember] public int[] IValues;
        [DataMember] public float[] FValues;
        [DataMember] public bool[] BValues;
    }
}
