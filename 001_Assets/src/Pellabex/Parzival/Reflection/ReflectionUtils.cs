/*
 * Reflection helpers with per-type caches. GetMemberInfo finds a member by name across public,
 * non-public, instance and static members and caches it. JsonUtilityFromJsonByType calls Unity's
 * generic JsonUtility.FromJson<T> for a Type known only at run time, caching the closed generic
 * method per type.
 */
namespace Pellabex.Parzival.Reflection
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using UnityEngine;

    public static class ReflectionUtils
    {
        private const string TypeFullNameTemplate = "{0}, {1}, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null";

        private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> memberInfoMap = new Dictionary<Type, Dictionary<string, MemberInfo>>();

        public static MemberInfo GetMemberInfo(Type type, string memberName)
        {
            // memberName is compared only with the empty string. A null name reaches GetMember,
            // which throws ArgumentNullException.
            if (type == null || memberName == string.Empty)
            {
                return null;
            }
            
            // try get from cache
            Dictionary<string, MemberInfo> memberInfoDictionary = null;
            if (memberInfoMap.ContainsKey(type))
            {
                memberInfoDictionary = memberInfoMap[type];
                if (memberInfoDictionary.ContainsKey(memberName))
                {
                    return memberInfoDictionary[memberName];
                }
            }

            // find in class
            var members = type.GetMember(memberName, MemberTypes.All, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            // Misses are not cached, so a missing name is searched again on every call.
            if (members == null || members.Length <= 0)
            {
                return null;
            }

            // make sure we've got the dictionary
            if (memberInfoDictionary == null)
            {
                memberInfoDictionary = new Dictionary<string, MemberInfo>();
                memberInfoMap[type] = memberInfoDictionary;
            }

            // cache the member
            return memberInfoDictionary[memberName] = members[0];
        }

        private static readonly Dictionary<Type, MethodInfo> JsonUtilityFromJsonGenericMethodInfoMap = new Dictionary<Type, MethodInfo>();

        private const string FromJsonMethodName = "FromJson";
        private static MethodInfo jsonUtilityFromJsonMethodInfo;
        
        public static object JsonUtilityFromJsonByType(Type type, string data)
        {
            // cache generic
            if (jsonUtilityFromJsonMethodInfo == null)
            {
                // Picks the generic definition FromJson<T>(string). The non-generic overload that
                // takes a Type is excluded by IsGenericMethodDefinition.
                jsonUtilityFromJsonMethodInfo = Array.Find(typeof(JsonUtility).GetMethods(BindingFlags.Public | BindingFlags.Static), m => m.Name == FromJsonMethodName && m.IsGenericMethodDefinition);
            }

            if (!JsonUtilityFromJsonGenericMethodInfoMap.ContainsKey(type))
            {
                // E.g. type Foo becomes FromJson<Foo>, built once and reused.
                JsonUtilityFromJsonGenericMethodInfoMap[type] = jsonUtilityFromJsonMethodInfo.MakeGenericMethod(type);
            }

            // Static call, so the target is null. Exceptions thrown inside FromJson arrive wrapped
            // in TargetInvocationException.
            return JsonUtilityFromJsonGenericMethodInfoMap[type].Invoke(null, new object[] {data});
        }
    }
}
