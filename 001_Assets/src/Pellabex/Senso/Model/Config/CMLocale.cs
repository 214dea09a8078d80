/*
 * Holds one localized text entry under an Id, with one string field per language code. Init does
 * nothing, because there are no references to resolve.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMLocale
    {
        [DataMember] public string Id;

        [DataMember] public string En;
        [DataMember] public string Es;
        [DataMember] public string Fr;
        [DataMember] public string De;
        [DataMember] public string It;
        [DataMember] public string Tr;
        [DataMember] public string Ru;
        [DataMember] public string Pt;
        [DataMember] public string Ko;
        [DataMember] public string Ja;
        [DataMember] public string ZhSi;
        [DataMember] public string ZhTr;

        public void Init(ConfigModel configModel)
        {
        }
    }
}
