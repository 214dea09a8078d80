/*
 * Shows one localised loading tip at a time, cycling through keys from loading_tip_0 up to the
 * configured hint count minus one. The view initialises itself in Awake, starting from a random
 * tip, and each ShowNextTip call advances and wraps.
 */
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Outpost.UI.View
{
	public class LoadingTipsView : BaseUIView
	{
		[SerializeField]private TextMeshProUGUI loadingTipsText;
		[SerializeField]private TextMeshProUGUI loadingTipsInstructionText;

		private const string LocalePrefix = "loading_tip_";
		private int tipAmount;
		private int tipNumber;

		private void Awake()
		{
			Init(name, null);
		}

		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);
			tipAmount = ConfigManager.Config.HintCount;
			tipNumber = GetRandomTipNumber();
			
			LocalisationManager.ApplyLocaleId(loadingTipsInstructionText, "loading_tips_instruction");
			ShowNextTip();
		}

		public void ShowNextTip()
		{
			loadingTipsText.gameObject.SetActive(false);
			tipNumber++;
			// For example, with five tips, number 4 advances to 5, wraps to 0, and shows
			// loading_tip_0.
			if (tipNumber >= tipAmount)
			{
				tipNumber = 0;
			}
				
			LocalisationManager.ApplyLocaleId(loadingTipsText, LocalePrefix + tipNumber);
			loadingTipsText.gameObject.SetActive(true);
		}

		private int GetRandomTipNumber()
		{
			// The integer Random.Range excludes its maximum, so with five tips this returns 0 to
			// 3, and the first ShowNextTip then shows tip 1 to 4.
			return Random.Range(0, tipAmount - 1);
		}
	}
}
