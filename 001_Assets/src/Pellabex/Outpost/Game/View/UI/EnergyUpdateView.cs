/*
 * A floating number for a health change that follows a moving world point on screen. Init stores
 * the delta and flags, picks a color gradient and plays a GoTweenFlow. The flow animates XValue,
 * YValue, AlphaValue and scale, and OnUpdate copies them into the screen offset and text alpha.
 * Every LateUpdate, the world point moves by a decaying speed and is projected through the game
 * camera into reference UI space, with the offset added. On completion the view raises Complete,
 * disables itself, leaves GameView.SortedSet and moves to a fixed position.
 */
using System;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using Pellabex.Parzival.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class EnergyUpdateView : BaseUIView
	{
		public event Action<EnergyUpdateView> Complete;

		#pragma warning disable 0649
		[SerializeField]
		private TextMeshProUGUI valueText;

		[SerializeField] 
		private Vector2 standardOffset;
		
		[SerializeField] 
		private Vector2 criticalOffset;

		[SerializeField]
		private float showDuration = 1.0f;

	    [SerializeField]
	    private TMP_ColorGradient damageColorGradient;

        [SerializeField]
	    private TMP_ColorGradient healingColorGradient;

        [SerializeField]
	    private TMP_ColorGradient nearDeathColorGradient;

        [SerializeField]
	    private TMP_ColorGradient armorDamageColorGradient;
        #pragma warning restore 0649

		/// <summary>
		/// The Start values are raw flow times in seconds, while the Len values are multiplied by
		/// showDuration. With showDuration 1, alpha fades from 0.7 s to 1.0 s and Y runs from 0.1 s
		/// to 1.0 s.
		/// </summary>
		private const float Xstart=0.0f;
		private const float Ystart=0.1f;
		private const float Astart=0.7f;
		private const float Xlen=1.0f;
		private const float Ylen=0.9f;
		private const float Alen=0.3f;
		private const float ScaleTime=0.1f;
		/// <summary>
		/// Critical numbers grow to 1.8 times normal size; other numbers grow to 1.0.
		/// </summary>
		private const float ScaleCritical=1.8f;
		private const float ScaleDefault=1.0f;
		/// <summary>
		/// Each DamageNumberCount step turns the end point by 0.3 of a circle (108 degrees) on a
		/// circle of radius 50.
		/// </summary>
		private const float NumberSpreadFactor = 0.3f;
		private const float PositionRadius = 50.0f;

		/// <summary>
		/// Read only by InitReset to seed XValue and YValue.
		/// </summary>
		public Vector2 StartOffset = new Vector2(0.0f, 0.0f);

		private GoTweenFlow flow;
		private Vector3 worldPosition;
		private Vector2 offset;
		private Vector3 speed;
		
		/// <summary>
		/// The tweens set these three properties by name through floatProp, so they must stay
		/// public properties with these exact names.
		/// </summary>
		public float XValue
		{
			get; 
			set;
		}

		public float YValue
		{
			get; 
			set;
		}

		public float AlphaValue
		{
			get; 
			set;
		}

		public bool Destroyed
		{
			get; 
			private set;
		}

	    private int HealthDelta
	    {
	        get;
	        set;
	    }
	    
	    private bool NearDeath
	    {
	        get;
	        set;
	    }
	    
	    private bool Critical
	    {
	        get;
	        set;
	    }

	    /// Is a shield absorbtion
	    private bool Armor
	    {
	        get;
	        set;
	    }

	    /// <summary>
	    /// Picks the angle of the end point in PositionSpread.
	    /// </summary>
	    private uint DamageNumberCount
	    {
	        get;
	        set;
	    }

		protected override void Awake()
		{
			base.Awake();
			// Disabled until Init, so LateUpdate does not position the number before its world
			// point and offset are set.
			this.enabled = false;
		}

		public void Init(string id, BaseUIView parent,
                    int healthDelta, bool nearDeath, bool critical, bool armor, 
		            uint damageNumberCount)
		{
			base.Init(id, parent);

			this.AlphaValue = 1.0f;
			this.valueText.enableVertexGradient = true;
			// Scale starts at zero, and the scale tween grows it over ScaleTime times
			// showDuration.
			this.transform.localScale = Vector3.zero;

            this.HealthDelta = healthDelta;
			this.NearDeath = nearDeath;
			this.Critical = critical;
		    this.Armor = armor;
		    this.DamageNumberCount = damageNumberCount;

			this.enabled = true;
			this.InitText();
			this.InitTween();
			// Removed again in OnComplete.
			GameView.SortedSet.Add(this);
		}

	    private void InitText()
	    {
	        int val = HealthDelta;
	        valueText.text = val.ToString();
	        // A negative delta gets the armor gradient when Armor is set, otherwise near-death or
	        // plain damage. Zero or positive counts as healing.
	        if (val < 0)
	        {
	            if (Armor)
	            {
	                valueText.colorGradientPreset = armorDamageColorGradient;
	            }
	            else
	            {
	                valueText.colorGradientPreset = NearDeath ? nearDeathColorGradient : damageColorGradient;
	            }
	        }
	        else
	        {
	            valueText.colorGradientPreset = healingColorGradient;
	        }
	    }

		private void InitTween()
		{

			
			var offset=Critical ? criticalOffset : standardOffset;
				
			float scale=Critical ? ScaleCritical : ScaleDefault;

			// Critical numbers skip the droop and use the non-elastic eases.
			CreateTextDisappearTween(offset.x, offset.y, scale, !Critical, !Critical);

		}

		protected override void InitReset()
		{
			base.InitReset();

            this.transform.localScale = Vector3.one;
            this.valueText.text = String.Empty;
			this.valueText.alpha = 1.0f;
			this.XValue = StartOffset.x;
			this.YValue = StartOffset.y;
			this.AlphaValue = 0.0f;

			if (this.flow != null)
			{
				this.flow.destroy();
			}

			this.flow = null;
		}


		/// <summary>
		/// X eases to the spread point over the whole run, alpha fades to zero from Astart, and
		/// scale starts at time 0. pinger picks Elastic, Sine and Expo eases over Circ, Expo and
		/// Sine. With droop, Y rises to the spread y over half its span and falls back to 0 over
		/// the other half.
		/// </summary>
		private void CreateTextDisappearTween(float xval, float yval, float scaleVal, bool droop = true, bool pinger=true)
		{
			var posSpread = PositionSpread();
			xval = posSpread.x;
			yval = posSpread.y;

			GoTweenConfig xValueTween = new GoTweenConfig();
			xValueTween.floatProp("XValue", xval);
			xValueTween.easeType = pinger ? GoEaseType.ElasticOut : GoEaseType.CircOut;

			GoTweenConfig yValueTween = new GoTweenConfig();
			yValueTween.floatProp("YValue", yval);
			yValueTween.easeType = pinger ? GoEaseType.SineOut : GoEaseType.ExpoOut;

			GoTweenConfig alphaValueTween = new GoTweenConfig();
			alphaValueTween.floatProp("AlphaValue", 0.0f);
			alphaValueTween.easeType = pinger ? GoEaseType.ExpoOut : GoEaseType.SineOut;

			GoTweenConfig scaleTween = new GoTweenConfig();
			scaleTween.scale(scaleVal);
			scaleTween.easeType = GoEaseType.QuartOut;

			this.flow = new GoTweenFlow();
			this.flow.setOnUpdateHandler(this.OnUpdate);
			this.flow.setOnCompleteHandler(this.OnComplete);

			this.flow.insert(Xstart, new GoTween(this, Xlen*showDuration, xValueTween));
			this.flow.insert(Astart, new GoTween(this, Alen*showDuration, alphaValueTween));
			this.flow.insert(0, new GoTween(this.transform, ScaleTime*showDuration, scaleTween));

			if (droop)
			{
				GoTweenConfig yValueRisingTween = new GoTweenConfig();
				yValueRisingTween.floatProp("YValue", 0.0f);
				yValueRisingTween.easeType = GoEaseType.SineIn;

			   // inject droop and fall
			   this.flow.insert(Ystart, new GoTween(this, Ylen*0.5f*showDuration, yValueTween));
				// The fall starts where the rise ends: with showDuration 1, at 0.1 + 0.45 = 0.55
				// s.
				this.flow.insert(Ystart+Ylen*0.5f*showDuration, new GoTween(this, Ylen*0.5f*showDuration,yValueRisingTween));
			}
			else
			{
				this.flow.insert(Ystart, new GoTween(this, Ylen*showDuration, yValueTween));
			}

			this.flow.play();
		}

		private Vector2 PositionSpread()
		{
			// Count 0 gives (0, 50). Count 1 gives 108 degrees, about (47.6, -15.5). Because 10
			// steps make three full turns, the pattern repeats every 10 counts.
			float r = DamageNumberCount * NumberSpreadFactor * 360.0f;
			float radians = r * Mathf.Deg2Rad;
			return new Vector2(PositionRadius * Mathf.Sin(radians), PositionRadius * Mathf.Cos(radians));
		}

		public void OnUpdate(AbstractGoTween tween)
		{
			this.offset = new Vector2(this.XValue, this.YValue);
			this.valueText.alpha = this.AlphaValue;
		}

		public void OnComplete(AbstractGoTween tween)
		{
			if (this.Complete != null)
			{
				this.Complete(this);
			}

			this.enabled = false;

		    GameView.SortedSet.Remove(this);

		    // The component is now disabled, so LateUpdate no longer overwrites this position.
		    this.rectTransform.anchoredPosition = new Vector2(-200.0f, -200.0f);
        }

		/// <summary>
		/// Destroys the flow but leaves the field set; InitReset later destroys it again and nulls
		/// it.
		/// </summary>
		public override void Reset()
		{
			if (this.flow == null)
			{
				return;
			}

			this.flow.destroy();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (this.flow == null)
			{
				return;
			}

			this.flow.destroy();
		}

		public override void InternalDispose()
		{
			this.Destroyed = true;

			base.InternalDispose();
		}

		/// <summary>
		/// Zero alpha keeps a pooled instance invisible until Init sets things up again.
		/// </summary>
		public void InitForPool()
		{
			this.valueText.alpha = 0.0f;
		}

		public void SetWorldPositionAndSpeed(Vector3 worldPosition, Vector3 speed)
		{
			this.worldPosition = worldPosition;
			this.speed = speed;
		}

		private void LateUpdate()
		{
			this.UpdatePosition();
		}

		/// <summary>
		/// Speed shrinks by Ylen (0.9) every frame, so the motion decays. A speed of 10 adds 9,
		/// then 8.1 and so on, approaching 90 in total.
		/// </summary>
		private void UpdatePosition()
		{
			this.speed *= Ylen;
			this.worldPosition += this.speed;

			var viewportPoint=GameCamera.Instance.UnityCamera.WorldToViewportPoint(this.worldPosition);

		    var position = new Vector2();
		    // Viewport coordinates from 0 to 1 map into reference space centered on zero, so
		    // viewport x 0.5 becomes 0. The y axis is divided by AspectRatioFactor.
		    position.x = viewportPoint.x * UIManager.ReferenceWidth - UIManager.ReferenceWidthDiv2;
            position.y = (viewportPoint.y * UIManager.ReferenceHeight) / UIManager.AspectRatioFactor - (UIManager.ReferenceHeightDiv2 / UIManager.AspectRatioFactor);
		    position += this.offset;
            this.rectTransform.anchoredPosition = position;
		}
	}
}
