/*
 * Data record for a map event: timing values (TimeMin, TimeMax, Duration), a locale id, a weapon
 * id with its position, light and ambient colors, light intensity, camera shake, and an observer
 * weapon with its reload time. Init does nothing, so both weapon ids stay plain strings.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
	[Serializable]
	[DataContract]
	public class CMEvent
	{
		#region Member variables
	
		// Inspector properties
		[DataMember]
		public string Id;
		[DataMember]
		public float TimeMin;
		[DataMember]
		public float TimeMax;
		[DataMember]
		public float Duration;
		[DataMember]
		public string LocaleId;
		[DataMember]
		public string WeaponId;
		[DataMember]
		public float[] WeaponPosition;
		[DataMember]
		public string LightColor;
		[DataMember]
		public string AmbientColor;
		[DataMember]
		public float LightIntensity;
		[DataMember]
		public float CameraShake;
		[DataMember]
		public string ObserverEventWeaponId;
		[DataMember]
		public float ObserverEventReloadTime;
		[DataMember]
		public string Icon;
	
		#endregion

		#region Initialization

		public void Init(ConfigModel configModel)
		{
			
		}
	
		#endregion
	}
}
