/*
 * Plays a reward burst: currency icons scatter from a start point, fly to a target point, and the
 * target's number counts up from the old quantity to the new one. Init stores the quantities,
 * picks icon and flash sprites for the currency type, builds one GoTweenFlow holding every tween
 * at fixed time offsets, and plays it. Each arriving icon is destroyed and makes the flash icon
 * blink. A nested count-up flow updates the target text and, for XP, victory points and quest
 * points, a fill slider. When the whole flow ends, OnFlowComplete fires and the view destroys its
 * clones and itself.
 */
using System;
using System.Globalization;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Outpost.UI.View
{
	public class CurrencyExplosionView : MonoBehaviour
	{
		[SerializeField] private Image goldIcon;
		[SerializeField] private Image gemIcon;
		[SerializeField] private Image xpIcon;
		[SerializeField] private Image whiteGoldIcon;
		[SerializeField] private Image whiteGemIcon;
		[SerializeField] private Image whiteXPIcon;
		[SerializeField] private Image questPointIcon;
		[SerializeField] private Image questPointIconWhite;
		[SerializeField] private Image victoryPointIcon;
		[SerializeField] private Image victoryPointIconWhite;
		[SerializeField] private Image whiteGlow;
		[SerializeField] private TextMeshProUGUI incText;

		/// <summary>
		/// icon is the template picked for this currency type; every flying item and the end icon
		/// are clones of it. flashIcon is the white version that blinks at the target as each item
		/// lands.
		/// </summary>
		private Image icon;
		private string currencyType;
		private Image slider;
		private Transform[] currencyItems;
		private GoTweenFlow currencyAddAnim;
		private Image endIcon;
		private Image flashIcon;
		private GoTweenFlow countUpTweenFlow;
		private TMP_Text numberTarget;

		/// <summary>
		/// Values the count-up runs between. For XP they are relative to the start of the target
		/// level; for other types they are the raw quantities.
		/// </summary>
		private int oldQuantity;
		private int newQuantity;
		private Color XpTextColor = new Color(0, 0.95f, 1);
		private Color GoldTextColor = new Color(1, 0.95f, 0.67f);
		private Color GemsTextColor = new Color(1, 0.75f, 1);

		/// <summary>
		/// Bounds on how many icons fly: one per unit gained, up to ten, and at least one even when
		/// nothing is gained.
		/// </summary>
		private const int MaxCurrencyAdd = 10;
		private const int MinCurrencyAdd = 1;
		/// <summary>
		/// Fixed maximum shown after the slash for victory points. Quest points and XP take their
		/// maximum from maxNumber instead.
		/// </summary>
		private const int MaxVictoryPoints = 10;

		private int MaxQuestPoints;
		private int MaxXp;
		/// <summary>
		/// Scattered icons land at a random distance between these radii, in local units, from the
		/// burst centre.
		/// </summary>
		private const float MinRadius = 30f;
		private const float MaxRadius = 90f;
		private const float DisperseTweenDuration = 0.5f;
		private const float MoveTweenDuration = 0.5f;

		/// <summary>
		/// Icons start scattering DisperseDelay apart. The flight stage begins MoveStartDelay after
		/// the last scatter starts, and individual flights start IterationDelay apart.
		/// </summary>
		private const float DisperseDelay = 0.06f;
		private const float MoveStartDelay = 0.3f;
		private const float IterationDelay = 0.04f;

		public delegate void OnFlowCompleteDelegate();

		/// <summary>
		/// Raised after the whole flow finishes, just before the view destroys itself.
		/// </summary>
		public event OnFlowCompleteDelegate OnFlowComplete;


		public const string SoftType = "gold";
		public const string HardType = "gems";
		public const string XpType = "xp";
		public const string QuestPointType = "questPoints";
		public const string VictoryPointType = "victoryPoints";
		
		private Vector3 iconScale;

		private bool setNativeSize;

		public int NumCurrencyToAdd { get; private set; }
		public Vector3 TargetPosition { get; private set; }

		/// <summary>
		/// Public so the GoKit intProp tween can animate it by name. The count-up writes
		/// intermediate values here, and SetAmountText reads them.
		/// </summary>
		public int DynamicNumber { get; set; }

		public void Init(Transform parent, int oldQuantity, int newQuantity, Vector3 startPos, Vector3 targetPos, string currencyType, TMP_Text numberTarget, Image slider = null, int maxNumber = 0, int targetLevel = 1, bool setNativeSize = true)
		{
			// The start point is a world position. After reparenting, only the local z is zeroed
			// and the scale is reset, which keeps the burst flat and at unit size under the new
			// parent.
			transform.position = startPos;
			transform.SetParent(parent);
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
			transform.localScale = Vector3.one;

			// Looked up for every currency type, but used only to turn XP totals into progress
			// within the target level.
			int minXpInLevel = ConfigManager.ConfigModel.GetUserLevelByLevel(targetLevel).LevelXp;

			if (currencyType == CurrencyExplosionView.XpType)
			{
				// For example, old 1200 and new 1500, with a level starting at 1000 and maxNumber
				// 400, give 200 and 500. The label reads +300, and the count-up target is then
				// capped to 400.
				this.oldQuantity = oldQuantity - minXpInLevel;
				this.newQuantity = newQuantity - minXpInLevel;
				incText.text = "+" + (this.newQuantity - this.oldQuantity).ToString("N0");

				MaxXp = maxNumber;

				if (this.newQuantity > MaxXp)
				{
					this.newQuantity = MaxXp;
				}
			}
			else
			{
				this.oldQuantity = oldQuantity;
				this.newQuantity = newQuantity;
				incText.text = "+" + (this.newQuantity - this.oldQuantity).ToString("N0");
			}
			
			this.currencyType = currencyType;
			this.numberTarget = numberTarget;
		
			this.slider = slider;
			this.setNativeSize = setNativeSize;
			
			whiteGlow.transform.localPosition = Vector3.zero;
			whiteGlow.transform.localScale = Vector3.zero;

			// Uses the raw parameters rather than the adjusted fields, then clamps the result to
			// one to ten items. Gaining 250 gold flies ten icons, gaining 3 flies three, and
			// gaining 0 still flies one.
			var diff = newQuantity - oldQuantity;

			if (diff > MaxCurrencyAdd)
			{
				diff = MaxCurrencyAdd;
			}

			if (diff < MinCurrencyAdd)
			{
				diff = MinCurrencyAdd;
			}

			NumCurrencyToAdd = diff;
			TargetPosition = targetPos;
			
			if (currencyType == QuestPointType)
			{
				MaxQuestPoints = maxNumber;
			}
			
			// Icons must be picked before the flow is built, because CreateCurrencyItems clones
			// the picked icon.
			SetCurrencyIcons();
			BuildCurrencyTweenFlow();

			// Moves the label's parent to the end of its sibling list so it draws over the other
			// children.
			incText.transform.parent.SetAsLastSibling();
			incText.gameObject.SetActive(true);
			incText.transform.localPosition = Vector3.zero;

			// XP text gets a plain colour, gold and gems set faceColor, and other types keep the
			// prefab colour. Non-XP types also get their end icon here, so it already sits at the
			// target while the items fly.
			if (currencyType == CurrencyExplosionView.XpType)
			{
				incText.color = XpTextColor;
			}
			else
			{
				if (currencyType == CurrencyExplosionView.SoftType)
				{
					incText.faceColor = GoldTextColor;
				}
				else if (currencyType == CurrencyExplosionView.HardType)
				{
					incText.faceColor = GemsTextColor;
				}
				SetUpEndIcon();
			}
			
			currencyAddAnim.play();
		}

		/// <summary>
		/// Any type string not matched here, XP included, falls to the default branch and uses the
		/// XP sprites.
		/// </summary>
		private void SetCurrencyIcons()
		{
			switch (currencyType)
			{
				case CurrencyExplosionView.SoftType:
					icon = goldIcon;
					flashIcon = whiteGoldIcon;
					break;
				case CurrencyExplosionView.HardType:
					icon = gemIcon;
					flashIcon = whiteGemIcon;
					break;
				case CurrencyExplosionView.VictoryPointType:
					icon = victoryPointIcon;
					flashIcon = victoryPointIconWhite;
					break;
				case CurrencyExplosionView.QuestPointType:
					icon = questPointIcon;
					flashIcon = questPointIconWhite;
					break;
				default:
					icon = xpIcon;
					flashIcon = whiteXPIcon;
					break;
			}
			if (setNativeSize)
			{
				icon.SetNativeSize();
			}
		}

		/// <summary>
		/// The glow scales up from time zero. The disperse and movement builders index
		/// currencyItems, so CreateCurrencyItems must run before them.
		/// </summary>
		private void BuildCurrencyTweenFlow()
		{
			currencyAddAnim = new GoTweenFlow();

			currencyAddAnim.insert(0, GoKitTweenExtensions.scaleTo(whiteGlow.transform, MoveTweenDuration, 1));
			CreateCurrencyItems();
			CreateDisperseTweens();
			CreateMovementTweens();

			currencyAddAnim.setOnCompleteHandler(OnCurrencyAnimComplete);
		}

		private void CreateCurrencyItems()
		{
			currencyItems = new Transform[NumCurrencyToAdd];

			for (int i = 0; i < NumCurrencyToAdd; i++)
			{
				currencyItems[i] = CreateCurrencyItem();
			}
		}

		private void CreateDisperseTweens()
		{
			for (int i = 0; i < NumCurrencyToAdd; i++)
			{
				// Picks a whole-degree angle from 0 to 359 and a radius between the two limits,
				// then converts them to x and y. Item i starts its scatter at 0.06 × (i + 1)
				// seconds.
				var disperseAngle = UnityEngine.Random.Range(0, 360);
				var disperseRad = disperseAngle * Mathf.Deg2Rad;

				var radius = UnityEngine.Random.Range(MinRadius, MaxRadius);

				var pos_x = Mathf.Cos(disperseRad) * radius;
				var pos_y = Mathf.Sin(disperseRad) * radius;

				Vector3 dispersePosition = new Vector3(pos_x, pos_y, 0);

				GoTween disperseTween = CreateCurrencyDisperseTween(currencyItems[i], dispersePosition);
				currencyAddAnim.insert(DisperseDelay * (i + 1), disperseTween);
			}
		}

		private void CreateMovementTweens()
		{

			// With ten items the flight stage starts at 0.06 × 10 + 0.3 = 0.9 s. Item i leaves at
			// 0.9 + 0.04 × (i + 1), so flights start between 0.94 and 1.3 s, and the glow shrink
			// and count-up both begin at 1.4 s.
			var moveStageStart = DisperseDelay * NumCurrencyToAdd + MoveStartDelay;

			// The glow shrinks over 0.04 s per item, which is 0.4 s for ten items.
			currencyAddAnim.insert(moveStageStart + MoveTweenDuration, GoKitTweenExtensions.scaleTo(whiteGlow.transform, IterationDelay * NumCurrencyToAdd, 0));
			currencyAddAnim.insert(moveStageStart + MoveTweenDuration, GetCountUpTween());
			
			for (int i = 0; i < NumCurrencyToAdd; i++)
			{
				currencyAddAnim.insert(moveStageStart + IterationDelay * (i + 1), CreateCurrencyMoveTween(currencyItems[i]));
			}
		}

		private GoTweenFlow GetCountUpTween()
		{
			// Resets the counter so the count-up text begins at oldQuantity.
			DynamicNumber = oldQuantity;

			countUpTweenFlow = new GoTweenFlow();
			
			GoTweenConfig textConfig = new GoTweenConfig();
			textConfig.onUpdate(OnNumberTweenUpdate);
			textConfig.intProp("DynamicNumber", newQuantity);

			GoTweenConfig targetConfig = new GoTweenConfig();
			targetConfig.onUpdate(OnNumberTweenUpdate);
			// The target label scales to 1.1 in ping-pong for N iterations of 0.5 / N seconds each
			// (0.05 s for ten items), so the pulsing spans the same 0.5 s as the count.
			targetConfig.loopType = GoLoopType.PingPong;
			targetConfig.easeType = GoEaseType.QuintOut;
			targetConfig.scale(1.1f);
			targetConfig.setIterations(NumCurrencyToAdd);
			
			var textTween = Go.to(this, MoveTweenDuration, textConfig);
			var targetTween = Go.to(numberTarget.gameObject.transform, (MoveTweenDuration / (NumCurrencyToAdd)), targetConfig);

			countUpTweenFlow.autoRemoveOnComplete = true;
			// When the count-up ends, the nested flow is destroyed and the text is written once
			// more from the final DynamicNumber.
			countUpTweenFlow.setOnCompleteHandler(OnCountUpTweenComplete);
			countUpTweenFlow.insert(0f, textTween);
			countUpTweenFlow.insert(0f, targetTween);
			return countUpTweenFlow;
		}

		private void OnCountUpTweenComplete(AbstractGoTween obj)
		{
			ClearTextTween();
			SetAmountText();
		}

		private void ClearTextTween()
		{
			if(countUpTweenFlow == null)
				return;
			countUpTweenFlow.destroy();
			countUpTweenFlow = null;
		}

		private void OnNumberTweenUpdate(AbstractGoTween obj)
		{
			SetAmountText();
		}

		/// <summary>
		/// XP, victory points and quest points show "current/max" and move the slider; other types
		/// show the plain number. Grouping uses invariant N0, so 12345 becomes 12,345.
		/// </summary>
		private void SetAmountText()
		{
			// XP at the maximum level is not written at all. XP above MaxXp, or with no slider,
			// leaves both the text and the slider unchanged. For example, 250 of 400 shows 250/400
			// and fills 0.625.
			if (currencyType == XpType && !AppUser.Instance.IsMaxLevel)
			{
				if (DynamicNumber <= MaxXp && slider != null)
				{
					numberTarget.text = String.Format("{0}/{1}", DynamicNumber.ToString("N0", CultureInfo.InvariantCulture), MaxXp);;
					slider.fillAmount = (float)DynamicNumber / (float)MaxXp;								
				}
				
			}
			else if (currencyType == VictoryPointType)
			{
				numberTarget.text = String.Format("{0}/{1}", DynamicNumber.ToString("N0", CultureInfo.InvariantCulture), MaxVictoryPoints);

				// The text is always written, but the slider moves only below the maximum and only
				// when a slider is given. For example, 4 of 10 victory points fills 0.4.
				if (DynamicNumber >= MaxVictoryPoints || slider == null)
					return;


				float percentage = DynamicNumber / (float) MaxVictoryPoints;
				
				slider.fillAmount = percentage;
			}
			else if (currencyType == QuestPointType)
			{
				numberTarget.text = String.Format("{0}/{1}", DynamicNumber.ToString("N0", CultureInfo.InvariantCulture), MaxQuestPoints);

				if (DynamicNumber >= MaxQuestPoints || slider == null)
					return;
				
				float percentage = (float)DynamicNumber / (float) MaxQuestPoints;
				slider.fillAmount = percentage;
			}
			else
			{
				numberTarget.text = DynamicNumber.ToString("N0", CultureInfo.InvariantCulture);
			}
		}
		
		private Transform CreateCurrencyItem()
		{
			// Instantiate copies the template's active state, so the clone is activated
			// explicitly. Passing false to SetParent places it in this view's local space at the
			// centre.
			var currencyImage = Instantiate(icon);
			var currencyTransform = currencyImage.transform;

			currencyTransform.SetParent(transform, false);
			currencyTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(icon.rectTransform.sizeDelta.x, icon.rectTransform.sizeDelta.y);
			currencyTransform.localPosition = Vector3.zero;
			currencyTransform.gameObject.SetActive(true);

			return currencyTransform;
		}

		private static GoTween CreateCurrencyDisperseTween(Transform currencyTransform, Vector3 dispersePosition)
		{
			// ExpoOut makes each icon shoot out fast and then settle at its scatter point.
			GoTween disperseTween = GoKitTweenExtensions.localPositionTo(currencyTransform, DisperseTweenDuration, dispersePosition);
			disperseTween.easeType = GoEaseType.ExpoOut;
			disperseTween.autoRemoveOnComplete = false;
			return disperseTween;
		}

		private GoTween CreateCurrencyMoveTween(Transform currencyTransform)
		{
			// Flies the item to TargetPosition in world space. SineIn starts slowly and speeds up
			// toward the target.
			GoTween moveTween = GoKitTweenExtensions.positionTo(currencyTransform, MoveTweenDuration, TargetPosition);
			moveTween.easeType = GoEaseType.SineIn;
			moveTween.setOnCompleteHandler(OnCurrencyIterationComplete);
			return moveTween;
		}

		private void TriggerFlashTween()
		{
			// Snaps the flash to transparent, then fades it to full over 0.1 s, so the blink
			// restarts for each icon that lands.
			flashIcon.CrossFadeAlpha(0f, 0f, false);
			flashIcon.CrossFadeAlpha(1f, 0.1f, false);
		}

		private void OnCurrencyIterationComplete(AbstractGoTween tween)
		{
			// The finished flight's target is the item's transform, so the item object is removed
			// as it arrives.
			Destroy(((tween as GoTween).target as Transform).gameObject);
			tween.destroy();
			TriggerFlashTween();
		}

		/// <summary>
		/// Clones the icon and the flash icon at the target position with the template's size and
		/// scale. flashIcon is replaced by its clone, which starts transparent, so later blinks and
		/// Destroy act on the clone.
		/// </summary>
		private void SetUpEndIcon()
		{
			Vector2 vector2 = icon.rectTransform.sizeDelta;
			endIcon = Instantiate(icon);
			endIcon.transform.SetParent(this.transform, false);
			endIcon.rectTransform.sizeDelta = vector2;
			
			endIcon.transform.localScale = icon.transform.localScale;
			endIcon.transform.position = TargetPosition;
			endIcon.gameObject.SetActive(true);
	
			flashIcon = Instantiate(flashIcon);
			flashIcon.transform.SetParent(this.transform, false);
			flashIcon.rectTransform.sizeDelta = vector2;
			flashIcon.transform.localScale = icon.transform.localScale;
			flashIcon.transform.position = TargetPosition;
			flashIcon.CrossFadeAlpha(0f, 0f, false);
			flashIcon.gameObject.SetActive(true);
		}

		/// <summary>
		/// Non-XP types build another end icon here. Listeners are notified before the view tears
		/// itself down.
		/// </summary>
		private void OnCurrencyAnimComplete(AbstractGoTween tween)
		{
			if (currencyType != XpType)
			{
				SetUpEndIcon();
			}

			if (OnFlowComplete != null)
			{
				OnFlowComplete();
			}
			
			Destroy();
		}

		/// <summary>
		/// Removes the cloned end and flash icons, then this view's object. The Destroy calls that
		/// take an argument resolve to UnityEngine.Object.Destroy, not to this overload.
		/// </summary>
		private void Destroy()
		{
			if (endIcon != null)
			{
				Destroy(endIcon.gameObject);
			}

			if (flashIcon != null)
			{
				Destroy(flashIcon.gameObject);
			}
			Destroy(gameObject);
		}
	}
}
