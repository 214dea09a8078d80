/*
 * Holds one deserialized shrink step with a time, a duration, a size and a weapon id. Init does
 * nothing, because no references are resolved.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMShrink
    {
        [DataMember] public string Id;

        [DataMember] public float Time;
        [DataMember] public float Duration;
                            
        [DataMember] public float Size;

        [DataMember] public string SpawnWeapon;

        public void Init(ConfigModel configModel)
        {
        }
    }
}
