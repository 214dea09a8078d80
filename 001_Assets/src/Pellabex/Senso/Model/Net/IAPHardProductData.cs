/*
 * Serializable record of a purchasable product: locale keys, image, per-store IDs, USD price,
 * store tier, hard-currency amount and an active flag.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class IAPHardProductData
	{
		public string Id;
		public uint Index;
		public string NameLocaleId;
		public string DescriptionLocaleId;
		public string Image;
		public string AppStoreId;
		public string GooglePlayId;
		public float USD;
		public uint AppStoreTier;
		public uint HardCurrency;
		public bool Active;
	}

}
