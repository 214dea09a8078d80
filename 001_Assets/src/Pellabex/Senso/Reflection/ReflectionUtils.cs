/*
 * Looks up a member of a type by name across public, non-public, instance and static bindings.
 * Each found MemberInfo is cached per type and name in a static dictionary, so repeat lookups skip
 * reflection.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace Pellabex.Senso.Reflection
{
	public static class ReflectionUtils
	{
		private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> memberInfoMap = new Dictionary<Type, Dictionary<string, MemberInfo>>();
		private static MethodInfo jsonUtilityFromJsonMethodInfo;

		/// <summary>
		/// A null type or empty name returns null. A name with no match also returns null and is
		/// not cached, so it is looked up again on every call. Only the first entry of GetMember's
		/// result is kept.
		/// </summary>
		public static MemberInfo GetMemberInfo(Type type, string memberName)
		{
			if (type == null || memberName == string.Empty)
			{
				return null;
			}

			Dictionary<string, MemberInfo> memberMap = null;
			if (memberInfoMap.ContainsKey(type))
			{
				memberMap = memberInfoMap[type];
				if (memberMap.ContainsKey(memberName))
				{
					return memberMap[memberName];
				}
			}

			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
			                     BindingFlags.Static | BindingFlags.Default;
			MemberInfo[] memberFound = type.GetMember(memberName, MemberTypes.All, flags);
			if (memberFound == null || memberFound.Length <= 0)
			{
				return null;
			}

			if (memberMap == null)
			{
				memberMap = new Dictionary<string, MemberInfo>();
				memberInfoMap[type] = memberMap;
			}

			MemberInfo member = memberFound[0];
			memberMap[memberName] = member;

			return member;
		}

	}
}
