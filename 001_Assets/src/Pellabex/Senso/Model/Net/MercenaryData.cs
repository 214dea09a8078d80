/*
 * Serializable per-mercenary progress record: numeric id, class id, XP, level and medals.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class MercenaryData
	{
		public uint Id;
		public string ClassId;
		public uint Xp;
		public uint Level;
		public uint Medals;
	}
}
