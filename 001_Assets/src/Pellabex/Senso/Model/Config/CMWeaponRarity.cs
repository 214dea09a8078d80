/*
 * Serializable data-contract record for one weapon rarity tier: rank, locale key, pickup asset,
 * spawn weight and two colours. Init accepts the config model but does nothing.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config;

[Serializable]
[DataContract]
public class CMWeaponRarity
{
	[DataMember]
	public string Id;

	[DataMember]
	public int Rank;

	[DataMember]
	public string LocaleId;

	[DataMember]
	public string PickupItemAssetId;

	[DataMember]
	public float SpawnWeight;

	[DataMember]
	public string Color;

	[DataMember]
	public string SecondaryColor;

	public void Init(ConfigModel configModel)
	{
	}
}
