/*
 * Serializable medal total for one class id, plus a signed int change value.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class MercenaryMedalData
	{
		public string ClassId;
		public uint Medals;
		public int MedalChange;
	}
}
