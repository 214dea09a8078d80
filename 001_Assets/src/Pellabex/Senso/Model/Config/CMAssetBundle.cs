/*
 * Serialized entry for one asset bundle: per-platform hashes and versions, the client version
 * range it applies to, and the initial, active, development and embed flags.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
	[Serializable]
	[DataContract]
	public class CMAssetBundle
	{
		#region Member variables
		
		// Inspector properties
		[DataMember]
		public string Id;
		[DataMember]
		public string HashIOS;
		[DataMember]
		public string HashAndroid;
		[DataMember]
		public int VersionIOS;
		[DataMember]
		public int VersionAndroid;
		[DataMember]
		public int MinClientVersion;
		[DataMember]
		public int MaxClientVersion;
		[DataMember]
		public bool Initial;
		[DataMember]
		public bool Active;
		[DataMember]
		public bool Development;
		[DataMember]
		public bool Embed;
		
		#endregion

		#region Initialization

		/// <summary>
		/// Kept so that every config type exposes Init(ConfigModel); there is nothing to resolve,
		/// so fields stay as deserialized.
		/// </summary>
		public void Init(ConfigModel configModel)
		{
			
		}
		
		#endregion
	}
}
