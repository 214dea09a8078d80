/*
 * Serializable record of a product priced in hard currency that grants an amount of soft currency.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class IAPSoftProductData
	{
		public string Id;
		public uint Index;
		public string NameLocaleId;
		public string DescriptionLocaleId;
		public string Image;
		public uint HardCurrencyPrice;
		public uint SoftCurrency;
	}
}
