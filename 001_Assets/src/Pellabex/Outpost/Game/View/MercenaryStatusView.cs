/*
 * Draws the overhead status widget for one mercenary: health and armor bars, item counters, ammo
 * readout, pickup and warning indicators, name, observer count and interaction timer. Awake hides
 * the widget, and Init binds it to a MercenaryView, registers it in GameView.SortedSet and shows
 * it. From then on, UpdatePosition runs every LateUpdate and keeps the widget at the mercenary's
 * anchored position. Health and armor losses play GoKit tween flows that animate this class's
 * public float properties by name. Each tick and completion callback redraws the sliders from
 * those properties. GameUIViewComparer orders UI views by world-space height.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Pellabex.Outpost.Game.View;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Utils;
using Pellabex.Parzival.Localisation;
using Pellabex.Outpost.Game.View.UI;

namespace Pellabex.Outpost.Game.View
{
public class MercenaryStatusView : BaseUIView
{
	#region Serialized Variable Declarations
	[SerializeField] private GameObject mercenaryHealthBarGO;
	[SerializeField] private GameObject mercenaryDamageWarningBarGO;
	[SerializeField] private GameObject mercenaryArmorBarGO;
	[SerializeField] private GameObject weaponEnergyBarGO;
	[SerializeField] private GameObject supplyItemCounterBarGO;
	[SerializeField] private GameObject batteryItemCounterBarGO;
	[SerializeField] private GameObject ammoGO;
	[SerializeField] private Image mercenaryHealthBarDamageFill;
	[SerializeField] private Image mercenaryHealthBarHighlight;
	[SerializeField] private Image mercenaryDamageWarningHighlight;
	[SerializeField] private Image supplyItemCounterImage;
	[SerializeField] private Image batteryItemCounterImage;
	[SerializeField] private Image ammoIconImage;
	[SerializeField] private TextMeshProUGUI mercenaryHealthText;
	[SerializeField] private TextMeshProUGUI supplyItemCounterText;
	[SerializeField] private TextMeshProUGUI batteryItemCounterText;
	[SerializeField] private TextMeshProUGUI userNameText;
	[SerializeField] private TextMeshProUGUI ammoText;
	[SerializeField] private GumSlider mercenaryHealthBarFillSlider;
	[SerializeField] private GumSlider mercenaryHealthBarDamageFillSlider;
	[SerializeField] private GumSlider mercenaryWarningHighlightFillSlider;
	[SerializeField] private GumSlider mercenaryArmorBarFillSlider;
	[SerializeField] private GumSlider mercenaryArmorBarDamageFillSlider;
	[SerializeField] private Sprite teamHPBarSprite;
	[SerializeField] private Sprite enemyHPBarSprite;
	[SerializeField] private Sprite enemyDamageBGSprite;
	[SerializeField] private Sprite teamDamageBGSprite;
	[SerializeField] private LayoutElement healthBarLayoutElement;
	[SerializeField] private TMP_ColorGradient teamColorPreset;
	[SerializeField] private TMP_ColorGradient enemyColorPreset;
	[SerializeField] private DeathBetMarkerView deathBetMarkerView;
	/// <summary>
	/// Added to the name font size each time AdjustPlayerUI runs for the user's view; non-user
	/// calls set the size back to initialNameSize.
	/// </summary>
	[SerializeField] private float playerNameSizeIncrease = 2;
	[SerializeField] private Sprite lightAmmoSprite;
	[SerializeField] private Sprite mediumAmmoSprite;
	[SerializeField] private Sprite heavyAmmoSprite;
	[SerializeField] private InteractionTimerView interactionTimerView;
	[SerializeField] WeaponPickUpIndicatorView weaponPickUpIndicatorView;
	[SerializeField] private AmountPickUpIndicatorView ammoPickUpIndicatorView;
	[SerializeField] private AmountPickUpIndicatorView healthPickUpIndicatorView;
	[SerializeField] private GameObject observerCountGameObject;
	[SerializeField] private TMP_Text observerCountText;
	#endregion
	/// <summary>
	/// These offsets are divided by UIManager.AspectRatioFactor in Awake, and UpdatePosition picks
	/// one of them from Mercenary.Grounded.
	/// </summary>
	private const float GroundedYOffset = 80;
	private const float NonGroundedYOffset = 180;
	/// <summary>
	/// Starting scale of a bar when a damage tween begins; the tween shrinks it back to 1.
	/// </summary>
	private const float scaleSizeDamage = 1.5f;
	#region Public properties
	/// <summary>
	/// The tween configs refer to these properties by string name, so renaming one, or making it
	/// private or a field, stops it from animating. The *Temp values are the front bars and the
	/// *TempBack values are the trailing damage fills.
	/// </summary>
	public float healthTemp { get; set; }
	public float healthTempBack { get; set; }
	public float healthScaleTemp { get; set; }
	public float healthAlphaTemp { get; set; }
	public float healthWarningAlphaTemp { get; set; }
	public float armorTemp { get; set; }
	public float armorTempBack { get; set; }
	public float armorScaleTemp { get; set; }
	public float armorAlphaTemp { get; set; }
	#endregion

	/// <summary>
	/// The latest health reported by UpdateMercenaryHealth; the bars always end up showing
	/// healthTarget / healthMax.
	/// </summary>
	private float healthTarget;
	private float healthMax;
	/// <summary>
	/// The first update snaps the bars without a tween and without a pickup indicator.
	/// </summary>
	private bool firstHealthUpdate = true;
	/// <summary>
	/// While true, a health increase does not snap the bars; OnHealthTweenComplete redraws them
	/// with the newest target instead.
	/// </summary>
	private bool healthBarTweenInProgress;
	private float armorTarget;
	private float armorMax;
	/// <summary>
	/// Unlike the health path, an increase on the first armor update still calls OnArmorAdded.
	/// </summary>
	private bool firstArmorUpdate = true;
	private bool armorBarTweenInProgress;
	private MercenaryView mercenaryView;
	private Image mercenaryHealthBarFillImage;
	private Sprite defaultHealthBarSprite;
	private GumPulse supplyCounterBarGumPulse;
	private GumPulse batteryCounterBarGumPulse;
	float initialNameSize;
	float initialHealthSize;
	/// <summary>
	/// Kept so that ClearHealthTween can destroy an unfinished flow before a new one starts or when
	/// the view is destroyed.
	/// </summary>
	private GoTweenFlow healthTweenFlow;
	private GoTweenFlow armorTweenFlow;

	private Vector2 groundedOffsetVector;
	private Vector2 nonGroundedOffsetVector;
	protected override void Awake()
	{
        base.Awake();

		// The counter pulses stay off until UpdateSupplyItemCounter or UpdateBatteryItemCounter
		// receives a nonzero count.
		this.supplyCounterBarGumPulse = this.supplyItemCounterBarGO.GetComponent<GumPulse>();
		this.supplyCounterBarGumPulse.enabled = false;

		this.batteryCounterBarGumPulse = this.batteryItemCounterBarGO.GetComponent<GumPulse>();
		this.batteryCounterBarGumPulse.enabled = false;

		this.mercenaryHealthBarFillImage = (mercenaryHealthBarFillSlider.gameObject.GetComponent<Image>());
		// Cached so AdjustPlayerUI can restore the user's own bar sprite after the team or enemy
		// sprite has been applied.
		this.defaultHealthBarSprite = this.mercenaryHealthBarFillImage.sprite;
		HideDeathBetMarker();

		groundedOffsetVector = new Vector2(0, GroundedYOffset / UIManager.AspectRatioFactor);
		nonGroundedOffsetVector = new Vector2(0, NonGroundedYOffset / UIManager.AspectRatioFactor);

        // Stays inactive until Init has a MercenaryView to follow.
        gameObject.SetActive(false);
	}

	/// <summary>
	/// Must run before any positioning: until mercenaryView is set, UpdatePosition returns without
	/// moving anything.
	/// </summary>
	public void Init(string id, BaseUIView parent, MercenaryView mercenaryView)
	{
		base.Init(id, parent);
		this.mercenaryView = mercenaryView;

		if (!this.mercenaryView.IsUserMercenaryView)
		{
			this.supplyItemCounterBarGO.SetActive(false);
			this.batteryItemCounterBarGO.SetActive(false);
			this.mercenaryHealthBarGO.SetActive(false);
			this.mercenaryArmorBarGO.SetActive(false);

			// With the bars hidden, the name is moved down to y = 0 so it sits where the bars
			// would be.
			Vector2 userNameOffsetPosition = this.userNameText.rectTransform.anchoredPosition;
			userNameOffsetPosition.y = 0;
			this.userNameText.rectTransform.anchoredPosition = userNameOffsetPosition;
		}
		// Captured after the non-user layout change; AdjustPlayerUI uses it to reset the name size
		// for non-user views.
		this.initialNameSize = this.userNameText.fontSize;

		GameView.SortedSet.Add(this);

		// Positioned before activation, so the first visible frame is already on the mercenary.
		UpdatePosition();
        gameObject.SetActive(true);

	}
	/// <summary>
	/// Clearing mercenaryView makes UpdatePosition a no-op until the next Init. Only the supply
	/// pulse is disabled here.
	/// </summary>
	protected override void InitReset()
	{
		base.InitReset();
		this.mercenaryView = null;

		this.supplyCounterBarGumPulse.enabled = false;
		this.initialNameSize = 0;
		HideDeathBetMarker();
	}

	public override void Show(bool animated = false, bool recursively = true)
	{
        base.Show(animated, recursively);
        gameObject.SetActive(true);
	}

	public override void Hide(bool animated = false, bool recursively = true)
	{
        base.Hide(animated, recursively);
        gameObject.SetActive(false);
	}

	/// <summary>
	/// The bars and counters need isUserMercenaryView as well as their own flag, while the name
	/// follows showUserName alone.
	/// </summary>
	public void UpdateVisiblity(bool showMercenaryEnergyBar, bool isUserMercenaryView, bool showSupplyItemCounterBar, bool showBatteryItemCounterBar, bool showUserName, bool showAsSecondaryTeam)
	{

		this.mercenaryHealthBarGO.gameObject.SetActive(showMercenaryEnergyBar && isUserMercenaryView);
		this.weaponEnergyBarGO.gameObject.SetActive(isUserMercenaryView);
		this.supplyItemCounterBarGO.gameObject.SetActive(showSupplyItemCounterBar && isUserMercenaryView);
		this.batteryItemCounterBarGO.gameObject.SetActive(showBatteryItemCounterBar && isUserMercenaryView);
		this.userNameText.gameObject.SetActive(showUserName);

		AdjustPlayerUI(isUserMercenaryView, showAsSecondaryTeam);
	}

	private void AdjustPlayerUI(bool isUser, bool showAsSecondaryTeam)
	{
		// The damage background shows the team colour for every view, including the user's own.
		mercenaryHealthBarDamageFill.sprite = showAsSecondaryTeam ? enemyDamageBGSprite : teamDamageBGSprite;

		if (isUser)
		{
			if (!mercenaryDamageWarningBarGO.gameObject.activeSelf)
			{
				mercenaryDamageWarningBarGO.gameObject.SetActive(true);
			}

			userNameText.enableVertexGradient = false;
			// Additive, so each call for the user's view makes the name larger by
			// playerNameSizeIncrease again.
			userNameText.fontSize += playerNameSizeIncrease;
			mercenaryHealthBarFillImage.sprite = defaultHealthBarSprite;
		}
		else
		{
			if (mercenaryDamageWarningBarGO.gameObject.activeSelf)
			{
				mercenaryDamageWarningBarGO.gameObject.SetActive(false);
			}


			userNameText.enableVertexGradient = true;
			userNameText.colorGradientPreset = showAsSecondaryTeam ? enemyColorPreset : teamColorPreset;
			mercenaryHealthBarFillImage.sprite = showAsSecondaryTeam ? enemyHPBarSprite : teamHPBarSprite;
			mercenaryHealthBarFillImage.sprite = showAsSecondaryTeam ? enemyHPBarSprite : teamHPBarSprite;
			userNameText.fontSize = initialNameSize;
		}

	}

	/// <summary>
	/// The instant path draws all three health sliders at the target. The animated path draws the
	/// front bar from healthTemp and the damage and warning fills from healthTempBack. Example:
	/// with health going from 80 to 50 and a max of 100, the front bar moves from 0.8 to 0.5.
	/// </summary>
	private void UpdateMercenaryHealthUI( bool instant )
	{
		if ( instant )
		{
			mercenaryHealthBarFillSlider.SetFill( healthTarget / healthMax, false, false );
			mercenaryHealthBarDamageFillSlider.SetFill( healthTarget / healthMax, false, false );
			mercenaryWarningHighlightFillSlider.SetFill(healthTarget / healthMax, false, false);
		}
		else
		{
			mercenaryHealthBarFillSlider.SetFill( healthTemp / healthMax, false, false );
			mercenaryHealthBarDamageFillSlider.SetFill( healthTempBack / healthMax, false, false );
			mercenaryWarningHighlightFillSlider.SetFill(healthTempBack / healthMax, false, false);
		}

		// The text is rewritten only when the truncated value changes, but it shows the rounded
		// value. For example, 49.6 and 49.9 both truncate to 49, so the label stays "50".
		int roundHealth = (int)healthTarget;
		if ( roundHealth != lastMercenaryHealth )
		{
			mercenaryHealthText.text = Mathf.RoundToInt( healthTarget ).ToString();
			lastMercenaryHealth = roundHealth;
		}
	}

	/// <summary>
	/// Increase and decrease are measured against the previous target before it is overwritten. For
	/// example, a change from 40 to 65.5 reports 25 to OnHealthAdded.
	/// </summary>
	public void UpdateMercenaryHealth( float energy, float maxEnergy )
	{
		bool decreased = energy < healthTarget;
		bool increased = energy > healthTarget;
		if ( increased && !firstHealthUpdate ) {
			OnHealthAdded( (int)(energy - healthTarget) );
		}

		healthTarget = energy;
		healthMax = maxEnergy;

		if (firstHealthUpdate)
		{
			UpdateMercenaryHealthUI(true);
			healthTemp = healthTarget;
			healthTempBack = healthTarget;
			firstHealthUpdate = false;
		}
		else
		{
			// A decrease during a running tween restarts the flow. Because the configs are
			// absolute, the bars continue from their current tweened values toward the new target.
			if ( decreased ) {
				BeginHealthTween();
			}
			else
			if ( !healthBarTweenInProgress ) {
				UpdateMercenaryHealthUI(true);
			}
		}
	}

	/// <summary>
	/// Timeline of the flow: scale goes from 1.5 to 1 and the highlight from 0.6 to 0 over 1 s. The
	/// front bar reaches the target at 0.5 s. The damage fill starts at 0.3 s and arrives at 0.8 s,
	/// so the lost portion stays visible briefly. The flow completes after 1 s.
	/// </summary>
	private void BeginHealthTween()
	{
		ClearHealthTween();

		healthTweenFlow = new GoTweenFlow();

		mercenaryHealthBarGO.transform.localScale = new Vector3(scaleSizeDamage, scaleSizeDamage, scaleSizeDamage);
		healthScaleTemp = scaleSizeDamage;
		healthAlphaTemp = 0.6f;
		// The warning highlight starts at the value of scaleSizeDamage and is tweened to 0 along
		// with the scale.
		healthWarningAlphaTemp = scaleSizeDamage;

		GoTweenConfig scaleTweenConfig = new GoTweenConfig();
		scaleTweenConfig.floatProp("healthScaleTemp", 1, false);
		scaleTweenConfig.floatProp("healthAlphaTemp", 0, false);
		scaleTweenConfig.floatProp("healthWarningAlphaTemp", 0, false);
		scaleTweenConfig.easeType = GoEaseType.CircOut;

		GoTweenConfig healthTweenConfig = new GoTweenConfig();
		healthTweenConfig.floatProp( "healthTemp", healthTarget, false );
		healthTweenConfig.easeType = GoEaseType.CircOut;

		GoTweenConfig healthTweenConfigBack = new GoTweenConfig();
		healthTweenConfigBack.easeType = GoEaseType.Linear;
		healthTweenConfigBack.floatProp( "healthTempBack", healthTarget, false );

		healthTweenFlow.insert( 0.0f, Go.to( this, 1f, scaleTweenConfig ) );
		healthTweenFlow.insert( 0.0f, Go.to( this, 0.5f, healthTweenConfig ) );
		healthTweenFlow.insert( 0.3f, Go.to( this, 0.5f, healthTweenConfigBack ) );
		healthTweenFlow.setOnUpdateHandler( OnHealthTweenUpdate );
		healthTweenFlow.setOnCompleteHandler( OnHealthTweenComplete );
		healthTweenFlow.play();

		healthBarTweenInProgress = true;
	}

	/// <summary>
	/// Snapping to healthTarget here draws any increase that arrived while the tween was running.
	/// </summary>
	private void OnHealthTweenComplete(AbstractGoTween tween)
	{
		tween.destroy();
		healthBarTweenInProgress = false;
		healthTemp = healthTarget;
		healthTempBack = healthTarget;
		UpdateMercenaryHealthUI(true);
	}

	/// <summary>
	/// Runs every tween tick: it redraws the bars from the tweened values and applies the pulse
	/// scale and highlight alpha.
	/// </summary>
	private void OnHealthTweenUpdate(AbstractGoTween tween)
	{
		UpdateMercenaryHealthUI( false );

		mercenaryHealthBarGO.transform.localScale = new Vector3(healthScaleTemp, healthScaleTemp, healthScaleTemp);
		mercenaryHealthBarHighlight.SetImageTransparency(healthAlphaTemp);
		mercenaryDamageWarningHighlight.SetImageTransparency(healthWarningAlphaTemp);

	}

	private void UpdateMercenaryArmorUI(bool instant)
	{
		// Values below 1 are drawn as empty. For example, armor 0.7 out of 50 shows 0 rather than
		// 0.014.
		float targetValueConv = armorTarget < 1f ? 0.0f : armorTarget / armorMax;
		float tempValueConv = armorTempBack < 1f ? 0.0f : armorTempBack / armorMax;

		if (instant)
		{
			mercenaryArmorBarFillSlider.SetFill(targetValueConv, false, false);
			mercenaryArmorBarDamageFillSlider.SetFill(targetValueConv, false, false);
		}
		else
		{
			// The front armor bar always shows armorTarget, so during a tween only the damage fill
			// moves and armorTemp is not read.
			mercenaryArmorBarFillSlider.SetFill(targetValueConv, false, false);
			mercenaryArmorBarDamageFillSlider.SetFill(tempValueConv, false, false);

		}
	}

	public void UpdateMercenaryArmor(float energy, float maxEnergy)
	{
		bool decreased = energy < armorTarget;
		bool increased = energy > armorTarget;

		if (increased)
		{
			OnArmorAdded((int)(energy - armorTarget));
		}

		armorTarget = energy;
		armorMax = maxEnergy;

		if (firstArmorUpdate)
		{
			UpdateMercenaryArmorUI(true);
			armorTemp = armorTarget;
			armorTempBack = armorTarget;
			firstArmorUpdate = false;
		}
		else
		{
			if (decreased)
			{
				BeginArmorTween();
			}
			else
			if (!armorBarTweenInProgress)
			{
				UpdateMercenaryArmorUI(true);
			}
		}
	}

	/// <summary>
	/// Uses the same 1 s, 0.5 s and 0.3 s + 0.5 s timing as BeginHealthTween, without the
	/// warning-highlight channel.
	/// </summary>
	private void BeginArmorTween()
	{
		ClearArmorTween();

		armorTweenFlow = new GoTweenFlow();

		mercenaryArmorBarGO.transform.localScale = new Vector3(scaleSizeDamage, scaleSizeDamage, scaleSizeDamage);
		armorScaleTemp = scaleSizeDamage;
		armorAlphaTemp = 0.6f;

		GoTweenConfig scaleTweenConfig = new GoTweenConfig();
		scaleTweenConfig.floatProp("armorScaleTemp", 1, false);
		scaleTweenConfig.floatProp("armorAlphaTemp", 0, false);
		scaleTweenConfig.easeType = GoEaseType.CircOut;

		GoTweenConfig armorTweenConfig = new GoTweenConfig();
		armorTweenConfig.floatProp("armorTemp", armorTarget, false);
		armorTweenConfig.easeType = GoEaseType.CircOut;

		GoTweenConfig armorTweenConfigBack = new GoTweenConfig();
		armorTweenConfigBack.easeType = GoEaseType.Linear;
		armorTweenConfigBack.floatProp("armorTempBack", armorTarget, false);

		armorTweenFlow.insert(0.0f, Go.to(this, 1f, scaleTweenConfig));
		armorTweenFlow.insert(0.0f, Go.to(this, 0.5f, armorTweenConfig));
		armorTweenFlow.insert(0.3f, Go.to(this, 0.5f, armorTweenConfigBack));
		armorTweenFlow.setOnUpdateHandler(OnArmorTweenUpdate);
		armorTweenFlow.setOnCompleteHandler(OnArmorTweenComplete);
		armorTweenFlow.play();

		armorBarTweenInProgress = true;
	}

	/// <summary>
	/// Unlike the health path, completion does not reset the tweened values or redraw the bars.
	/// </summary>
	private void OnArmorTweenComplete(AbstractGoTween tween)
	{
		tween.destroy();
		armorBarTweenInProgress = false;
	}

	private void OnArmorTweenUpdate(AbstractGoTween tween)
	{
		UpdateMercenaryArmorUI(false);

		mercenaryArmorBarGO.transform.localScale = new Vector3(armorScaleTemp, armorScaleTemp, armorScaleTemp);
		// The armor tween drives mercenaryHealthBarHighlight, the same image the health tween
		// fades.
		mercenaryHealthBarHighlight.SetImageTransparency(armorAlphaTemp);
	}

	/// <summary>
	/// At zero the text is blanked, the icon is set to 0.2 alpha and 0.8 scale, and the pulse
	/// stops. Any nonzero count restores full alpha, scale 1 and the pulse. The icon's RGB values
	/// are kept in both cases.
	/// </summary>
	public void UpdateSupplyItemCounter(int supplytemCount)
	{
		supplyItemCounterText.text = supplytemCount.ToString();
		var supplyCounterColor = supplyItemCounterImage.color ;

		if (supplytemCount == 0){
			supplyItemCounterText.text = string.Empty;
			supplyItemCounterImage.color = new Color( supplyCounterColor.r, supplyCounterColor.g, supplyCounterColor.b, 0.2f );
			supplyItemCounterImage.transform.localScale = new Vector3( 0.8f, 0.8f, 0.8f);
			supplyCounterBarGumPulse.enabled = false;

		}else{
			supplyItemCounterImage.color = new Color( supplyCounterColor.r, supplyCounterColor.g, supplyCounterColor.b, 1f );
			supplyItemCounterImage.transform.localScale = Vector3.one;
			supplyCounterBarGumPulse.enabled = true;

		}

	}

	/// <summary>
	/// Same zero and nonzero handling as UpdateSupplyItemCounter, applied to the battery counter.
	/// </summary>
	public void UpdateBatteryItemCounter(int batteryItemCount)
	{
		batteryItemCounterText.text = batteryItemCount.ToString();
		var batteryCounterColor = batteryItemCounterImage.color;

		if (batteryItemCount == 0){
			batteryItemCounterText.text = string.Empty;
			batteryItemCounterImage.color = new Color( batteryCounterColor.r, batteryCounterColor.g, batteryCounterColor.b, 0.2f );
			batteryItemCounterImage.transform.localScale = new Vector3( 0.8f, 0.8f, 0.8f);
			batteryCounterBarGumPulse.enabled = false;
		}else{
			batteryItemCounterImage.color = new Color( batteryCounterColor.r, batteryCounterColor.g, batteryCounterColor.b, 1f );
			batteryItemCounterImage.transform.localScale = Vector3.one;
			batteryCounterBarGumPulse.enabled = true;

		}

	}

	public void SetUserNameText(string userName)
	{
		LocalisationManager.ApplyLiteral( this.userNameText, userName );
	}

	public void ShowDeathBetMarker(string userName, uint deathTime)
	{
		// The marker's own GameObject name serves as its id, and this view is passed as its
		// parent.
		this.deathBetMarkerView.Init(deathBetMarkerView.gameObject.name, this, userName, deathTime);
		this.deathBetMarkerView.gameObject.SetActive(true);
	}

	public void HideDeathBetMarker()
	{
		this.deathBetMarkerView.gameObject.SetActive(false);
	}

	/// <summary>
	/// Ammo pickups are shown only after the weapon indicator's delay has completed. Any running
	/// ammo animation is finished first, then the indicator is re-initialised.
	/// </summary>
	public void OnAmmoAdded(int ammoAmount, int calibre)
	{
		if(weaponPickUpIndicatorView.DelayComplete)
		{
			ammoPickUpIndicatorView.OnAnimationComplete();
			ammoPickUpIndicatorView.Init(ammoAmount, calibre);
		}
	}

	public void OnSpecialAmmo(float specialAmmo)
	{
		// Triggers on the transition from below 1 to above 0. Going from 0 to 3 shows the
		// indicator, as does 0.5 to 2; going from 3 to 5 does not.
		if(lastSpecialAmmo < 1 && specialAmmo > 0)
		{
			weaponPickUpIndicatorView.OnAnimationComplete();
			weaponPickUpIndicatorView.Init("special_ammo_indicator", true);
		}
		lastSpecialAmmo = specialAmmo;
	}

	public void OnWeaponChange(CMWeapon cmWeapon)
	{
		weaponPickUpIndicatorView.OnAnimationComplete();
		weaponPickUpIndicatorView.Init(cmWeapon);
	}

	/// <summary>
	/// Health and armor pickups share healthPickUpIndicatorView and differ only in the second Init
	/// argument.
	/// </summary>
	public void OnHealthAdded(int amountAdded)
	{
		healthPickUpIndicatorView.OnAnimationComplete();
		healthPickUpIndicatorView.Init(amountAdded, 1);
	}

	public void OnArmorAdded(int amountAdded)
	{
		healthPickUpIndicatorView.OnAnimationComplete();
		healthPickUpIndicatorView.Init(amountAdded, 2);
	}

	private int lastAmmoAmount;
	/// <summary>
	/// Shows the out-of-ammo indicator only when the count goes from positive to zero. Because
	/// lastAmmoAmount starts at 0, a first call with 0 shows nothing.
	/// </summary>
	public void UpdateCurrentWeaponAmmo(int ammo, int calibre)
	{
		if(lastAmmoAmount > 0 && ammo == 0)
		{
			weaponPickUpIndicatorView.OnAnimationComplete();
			weaponPickUpIndicatorView.Init("out_of_ammo_indicator", false);
		}
		lastAmmoAmount = ammo;

		SetAmmoText(ammo, calibre);
		ShowAmmo();
	}

	/// <summary>
	/// Counts below this are drawn red: 9 is red and 10 is white.
	/// </summary>
	int lowAmmoThreshold = 10;
	public void SetAmmoText(int ammo, int calibre)
	{
		//Set text
		ammoText.text = ammo.ToString();

		//Set Icon
		switch (calibre)
		{
		case (int)WeaponCalibre.Light:
			ammoIconImage.sprite = lightAmmoSprite;
			break;
		case (int)WeaponCalibre.Medium:
			ammoIconImage.sprite = mediumAmmoSprite;
			break;
		case (int)WeaponCalibre.Heavy:
			ammoIconImage.sprite = heavyAmmoSprite;
			break;
		// An unrecognised calibre falls back to the light ammo icon.
		default:
			ammoIconImage.sprite = lightAmmoSprite;
			break;
		}

		//Set text color
		if(ammo < lowAmmoThreshold)
		{
			ammoText.faceColor = Color.red;
		}
		else
		{
			ammoText.faceColor = Color.white;
		}

		// Resizes the icon to the chosen sprite's own pixel size, since the calibre sprites can
		// differ.
		ammoIconImage.SetNativeSize();
	}

	public void ShowAmmo()
	{
		ammoGO.SetActive(true);
	}

	public void HideAmmo()
	{
		ammoGO.SetActive(false);
	}

	public void UpdateObserverCount(int observerCount)
	{
		LocalisationManager.ApplyLiteral(observerCountText, observerCount.ToString());
		// Zero or negative counts hide the observer badge; the text is still updated.
		observerCountGameObject.SetActive(observerCount > 0);
	}

	private int lastMercenaryHealth;
	private float lastSpecialAmmo = 0;

	/// <summary>
	/// Runs after all Update calls, so the widget follows a mercenary that moved earlier in the
	/// same frame.
	/// </summary>
	private void LateUpdate()
	{

		UpdatePosition();
	}

	public void UpdatePosition()
	{
		if (mercenaryView == default(MercenaryView))
		{
			return;
		}

		// UnityEngine.Object overrides equality, so a destroyed GameObject compares equal to null
		// and the widget stops following it.
		if (mercenaryView.gameObject.Equals(null)) {
			return;
		}

		Vector2 targetAnchoredPosition = mercenaryView.AnchoredPosition + (mercenaryView.Mercenary.Grounded ? groundedOffsetVector : nonGroundedOffsetVector);

		// Returns early when the widget is already at the target on both axes, which skips the
		// write.
		if (Mathf.Approximately(targetAnchoredPosition.x, rectTransform.anchoredPosition.x ))
		{
			if ( Mathf.Approximately(targetAnchoredPosition.y, rectTransform.anchoredPosition.y ))
			{
				return;
			}
		}

		Vector2 thisAnchoredPosition = rectTransform.anchoredPosition;
		if (mercenaryView.IsUserMercenaryView)
		{
			// The user's widget snaps when it is more than 5 units away. Otherwise it covers two
			// thirds of the gap each frame, so 3 units away moves 2 and leaves 1. Other
			// mercenaries' widgets always snap.
			if ((thisAnchoredPosition - targetAnchoredPosition).magnitude > 5)
			{
				thisAnchoredPosition = targetAnchoredPosition;
			}
			else
			{
				thisAnchoredPosition.x = thisAnchoredPosition.x + (targetAnchoredPosition.x-thisAnchoredPosition.x) / 1.5f;
				thisAnchoredPosition.y = thisAnchoredPosition.y + (targetAnchoredPosition.y - thisAnchoredPosition.y) / 1.5f;
			}
		}
		else
		{
			thisAnchoredPosition = targetAnchoredPosition;
		}

		
		rectTransform.anchoredPosition = thisAnchoredPosition;	
	}

	private void ClearHealthTween()
	{
		if ( healthTweenFlow != null )
		{
			healthTweenFlow.destroy();
			healthTweenFlow = null;
		}
	}

	private void ClearArmorTween()
	{
		if (armorTweenFlow != null)
		{
			armorTweenFlow.destroy();
			armorTweenFlow = null;
		}
	}

	/// <summary>
	/// The tween flows are destroyed first so their callbacks cannot touch this view afterwards.
	/// Removal from SortedSet balances the Add in Init.
	/// </summary>
	protected override void OnDestroy()
	{
		ClearHealthTween();
		ClearArmorTween();

        base.OnDestroy();

		GameView.SortedSet.Remove(this);
	}

	/// <summary>
	/// Activates the timer view before starting the countdown; HideInteraction stops the timer
	/// before hiding it.
	/// </summary>
	public void ShowInteraction(float duration)
	{
		interactionTimerView.Show();
		interactionTimerView.ShowInteraction(duration);
	}

	public void HideInteraction()
	{
		interactionTimerView.HideInteraction();
		interactionTimerView.Hide();
	}
}

public class GameUIViewComparer : IComparer<BaseUIView>
{

    /// <summary>
    /// Views higher in world space sort first. Two views where either GameObject has been destroyed
    /// compare as equal.
    /// </summary>
    public int Compare(BaseUIView item0, BaseUIView item1)
    {
        if (item0.gameObject.Equals(null) || item1.gameObject.Equals(null)) {
            return 0;
        }

        // The difference is truncated to int, so views less than 1 unit apart compare equal. For
        // example, y values of 10.4 and 10.9 give (int)0.5 = 0.
        return (int)(item1.transform.position.y - item0.transform.position.y);
    }

}
}
