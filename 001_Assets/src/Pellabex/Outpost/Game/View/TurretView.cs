/*
 * Turret view that keeps its base unrotated. On the first Init it takes a TurretStatusView from
 * the pool and clones a muzzle-flash prefab under the muzzle locator. Entity updates and
 * UpdateEnergy feed health into the status view, Update hides it while the turret is off camera,
 * Return hides it for reuse, and OnDestroy destroys it. PlayFireAnimation triggers the muzzle
 * flash, so Init must have run first.
 */
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;
using Pellabex.Senso.Physics;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
	public class TurretView : WeaponView
	{
		private static readonly string muzzleFlashDefault = "muzzle_flash_default";

		[SerializeField]
		private Transform gunTransform = default;

		[SerializeField]
		private Transform muzzleLocator = default;

		[SerializeField]
		private Transform baseTransform = default;

		/// <summary>
		/// Set from the entity in Init; an entity that is not a Weapon leaves it null.
		/// </summary>
		private Weapon weapon;

		// Mercenary
		private TurretStatusView turretStatusView;

		private int statusViewVisibilityCheckCounter = 0;

		private VfxTrigger muzzleFlash;

		public override void Init(Entity entity, PoolManager poolManager)
		{
			base.Init(entity, poolManager);

			weapon = entity as Weapon;

			RefreshTurretStatusView();
		}

		private void RefreshTurretStatusView()
		{
			// Display Status GameObject
			if (turretStatusView == null)
			{
				turretStatusView = OutpostGameObjectPoolManager.Instance.Get<TurretStatusView>();
				var statusGameObject = turretStatusView.gameObject;
				statusGameObject.name = $"TurretStatus_{Entity}";
				turretStatusView = statusGameObject.GetComponent<TurretStatusView>();

				statusGameObject.transform.SetParent(GameUIView.Instance.EntityStatusContainerRectTransform, false);
				turretStatusView.Init(statusGameObject.name, null, this, ShowAsSecondaryTeam);

				// The starting fill is current health over configured health; for example, 40 of
				// 80 gives 0.5 and the text 40.
				float hp = weapon.Health;
				turretStatusView.UpdateHealthBarFill(hp / weapon.CmWeapon.Health);
				turretStatusView.UpdateMercenaryHealthText(hp);
			}

			if (muzzleFlash == null)
			{
				GameObject muzzleFlashPrefab = AssetManager.GetObject<GameObject>(muzzleFlashDefault);
				GameObject muzzleFlashClone = GameObject.Instantiate(muzzleFlashPrefab);
				muzzleFlashClone.transform.localScale = Vector3.one;
				muzzleFlashClone.transform.SetParent(muzzleLocator);
				muzzleFlashClone.transform.localPosition = Vector3.zero;
				// The muzzle flash sits at the locator's origin, turned 90 degrees about Y
				// relative to it.
				muzzleFlashClone.transform.localRotation = Quaternion.Euler(0, 90, 0);

				muzzleFlash = muzzleFlashClone.GetComponent<VfxTrigger>();
			}
		}

		private bool ShowAsSecondaryTeam
		{
			get
			{
				var showAsSecondary = false;
				if (GameController.Instance.GameUserMode == GameUserMode.Player)
				{
					showAsSecondary = !GameController.Instance.IsUserMercenaryTeam(weapon.Mercenary.TeamIndex);
				}
				else
				{
					switch (GameController.Instance.GameMode)
					{
						case GameMode.Supply:
							showAsSecondary = weapon.Mercenary.TeamIndex == 1;
							break;
						case GameMode.Survival:
							showAsSecondary = true;
							break;
					}
				}

				return showAsSecondary;
			}
		}

		public void UpdateEnergy(float energy)
		{
			// The fill is energy over the entity's MaxEnergy, read through Crate; for example, 30
			// of 60 gives 0.5.
			turretStatusView.UpdateHealthBarFill(energy / (Entity as Crate).MaxEnergy);
			turretStatusView.UpdateMercenaryHealthText(energy);
		}

		public void ShowEnergyUpdateView(int damage)
		{
			GameView.Instance.ShowEnergyUpdateView(this, damage);
		}

		protected override void EntityOnUpdated(Entity entity)
		{
			base.EntityOnUpdated(entity);

			float hp = (Entity as Weapon).Health;
			turretStatusView.UpdateHealthBarFill(hp / (Entity as Weapon).CmWeapon.Health);
			turretStatusView.UpdateMercenaryHealthText(hp);
		}

		#region Unity Events

		protected override void Update()
		{
			base.Update();

			// Lock rotation for turrets
			baseTransform.rotation = Quaternion.identity;

			// Hide turret status view if turret is off screen
			if (turretStatusView != null && !turretStatusView.Hidden)
			{
				// Visibility is checked only on every fifth frame while the status view exists and
				// is not Hidden. The object is switched only when its active state differs from
				// the result.
				statusViewVisibilityCheckCounter++;
				if (statusViewVisibilityCheckCounter >= 5)
				{
					var isVisible = GameCamera.IsWorldPositionVisible(transform.position);
					if (isVisible && !turretStatusView.gameObject.activeSelf)
					{
						turretStatusView.gameObject.SetActive(true);
					}
					else if (!isVisible && turretStatusView.gameObject.activeSelf)
					{
						turretStatusView.gameObject.SetActive(false);
					}
					statusViewVisibilityCheckCounter = 0;
				}
			}
		}

		#endregion

		public override void Show()
		{
			base.Show();
			if (turretStatusView != null)
			{
				turretStatusView.Show();
			}
		}

		public override void Hide()
		{
			base.Hide();
			if (turretStatusView != null)
			{
				turretStatusView.Hide();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (turretStatusView != null)
			{
				turretStatusView.SafeDestroy();
				turretStatusView = null;
			}
		}

		public override void Return()
		{
			base.Return();

			// Return only hides the status view, so a pooled turret keeps it; OnDestroy is what
			// destroys it.
			if (turretStatusView != null)
			{
				turretStatusView.Hide();
			}
		}

		public void PlayFireAnimation()
		{
			muzzleFlash.Trigger();
		}
	}
}
