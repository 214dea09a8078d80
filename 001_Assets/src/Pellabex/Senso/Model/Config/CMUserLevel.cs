/*
 * Holds one deserialized user level entry, a level number and its XP value; Init does nothing.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMUserLevel
    {
        [DataMember] public string Id;

        [DataMember] public int Level;

        [DataMember] public int LevelXp;

        public void Init(ConfigModel configModel)
        {
        }
    }
}
