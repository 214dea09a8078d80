/*
 * Drives a pooled shield mesh for a weapon. After Init supplies the weapon, pool and rotation,
 * every frame writes an impact glow and a damage blend into a MaterialPropertyBlock and holds the
 * shield at a set world rotation. ImpactShield restarts the glow, and UpdateShield changes the
 * held rotation. DestroyShield plays the decay particles and returns the object to the pool once
 * the VfxDestroyableRoot has finished. Reset clears the shader values and stops any such wait, so
 * a pooled instance starts clean.
 */
using System.Collections;
using Pellabex.Outpost.Graphics;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
	[RequireComponent(typeof(VfxDestroyableRoot))]
	public class ShieldView : MonoBehaviour, IPoolable
	{
		private const float ImpactDuration = 1;

		[SerializeField]
		private ParticleSystem decayParticles = default;

		[SerializeField]
		private MeshRenderer meshRenderer = default;

		private VfxDestroyableRoot vfxDestroyableRoot;
		private UnityEngine.Coroutine waitForDestroyablesRoutine;
		/// <summary>
		/// Static, so it is shared by every ShieldView. Once set it stays set, so only the first
		/// instance to wake runs the start-and-stop pair below.
		/// </summary>
		private static bool destroyRoutineInitialised = false;

		private bool Initialized = false;
		private float impactTimer;
		private MaterialPropertyBlock propertyBlock;

		protected virtual void Awake()
		{
			vfxDestroyableRoot = GetComponent<VfxDestroyableRoot>();

			propertyBlock = new MaterialPropertyBlock();

			if (!destroyRoutineInitialised)
			{
				destroyRoutineInitialised = true;

				CreateDestroyRoutine();
				ClearRoutine();
			}
		}

		private void Update()
		{
			// ImpactShield sets the timer to one second, and emission falls from 2 to 0 as the
			// timer runs down; for example, 0.25 s left gives 0.5.
			if (impactTimer >= 0f)
			{
				impactTimer -= Time.deltaTime;

				propertyBlock.SetFloat(VfxShaderPropertyIds.Emission, Mathf.Clamp01(impactTimer / ImpactDuration) * 2f);
			}
			else
			{
				propertyBlock.SetFloat(VfxShaderPropertyIds.Emission, 0f);
			}

			// Runs from 0 at full health to 1 at zero health, and needs Init first because weapon
			// and maxHealth come from it. At 75 of 100 it is 0.25, giving AlphaDepth -0.24 + 0.25
			// × 1.48 = 0.13; across all health values AlphaDepth spans -0.24 to 1.24.
			float damagePercentage = 1f - ((float)weapon.Health / (float)maxHealth);
			propertyBlock.SetFloat(VfxShaderPropertyIds.Blend, damagePercentage);
			propertyBlock.SetFloat(VfxShaderPropertyIds.AlphaDepth, -0.24f + damagePercentage * 1.48f);

			meshRenderer.SetPropertyBlock(propertyBlock);
			// Reapplied every frame, so the shield keeps the stored world rotation whatever its
			// parent does.
			transform.rotation = worldRotation;
		}

		Pellabex.Parzival.Pooling.PoolManager pool;
		Quaternion worldRotation;
		Weapon weapon;
		float maxHealth;

		public void ReturnToPool()
		{
			pool.Return(this);
		}

		public void ImpactShield()
		{
			impactTimer = ImpactDuration;
		}

		public void UpdateShield(Quaternion rotation)
		{
			worldRotation = rotation;
		}

		public void DestroyShield()
		{
			// An inactive shield skips the particles and the wait, and goes straight back to the
			// pool.
			if (!gameObject.activeSelf)
			{
				ReturnToPool();
				return;
			}

			decayParticles.Play(true);
			CreateDestroyRoutine();
		}

		private void CreateDestroyRoutine()
		{
			// Runs on the shared CoroutineManager rather than on this object, and the handle is
			// kept so ClearRoutine can stop it.
			waitForDestroyablesRoutine = Pellabex.Parzival.Coroutines.CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
		}

		private IEnumerator WaitForDestroyables()
		{
			yield return vfxDestroyableRoot.Destroy();

			ReturnToPool();
		}

		private void ClearRoutine()
		{
			if (waitForDestroyablesRoutine != null)
			{
				Pellabex.Parzival.Coroutines.CoroutineManager.Instance.StopExternalCoroutine(waitForDestroyablesRoutine);
				waitForDestroyablesRoutine = null;
			}
		}

		public void Reset()
		{
			propertyBlock.SetFloat(VfxShaderPropertyIds.Emission, 0f);
			propertyBlock.SetFloat(VfxShaderPropertyIds.AlphaDepth, 0f);
			propertyBlock.SetFloat(VfxShaderPropertyIds.Blend, 0f);

			vfxDestroyableRoot?.ResetAll();

			// Stopping a pending wait here keeps a reset instance from being handed back to the
			// pool again when that wait ends.
			ClearRoutine();
		}

		public void Dispose()
		{
			this.SafeDestroy();
		}

		public void Init(Weapon weapon, PoolManager projectilePool, Quaternion rotation)
		{
			this.weapon = weapon;
			this.maxHealth = weapon.CmWeapon.Health;

			pool = projectilePool;
			transform.localPosition = Vector3.zero;
			this.worldRotation = rotation;
			transform.rotation = worldRotation;
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
