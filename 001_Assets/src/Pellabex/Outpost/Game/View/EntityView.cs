/*
 * Base view for pooled entities, following an Entity's simulated position and angle. Init
 * subscribes to the entity's Updated event, and each update turns the mirrored collider position
 * and angle into a target. The view either snaps to the target or, with EntityViewInterpolation
 * on, eases toward it in Update. Show snaps to the target. Return sends the view to the pool given
 * in Init, or to the shared manager.
 */
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Pooling;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Math;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public abstract class EntityView : MonoBehaviour, IPoolable
    {
        private Vector2 anchoredPosition;

        /// <summary>
        /// Turns world position into centred UI reference units: viewport x 0.5 gives 0, and y is
        /// scaled by the aspect factor on both terms.
        /// </summary>
        public Vector2 AnchoredPosition
        {
            get
            {
                var pos = mainCamera.WorldToViewportPoint(transform.position);
                anchoredPosition.x = pos.x * UIManager.ReferenceWidth - UIManager.ReferenceWidthDiv2;
                anchoredPosition.y = (pos.y * UIManager.ReferenceHeight) / UIManager.AspectRatioFactor - (UIManager.ReferenceHeightDiv2 / UIManager.AspectRatioFactor);

                return anchoredPosition;
            }
        }

        public const uint MaxDamageTextCount = 5;

        public Entity Entity { get; private set; }
        public bool Initialized { get; private set; }
        public bool Hidden { get; private set; }
        public uint DamageTextCount { get; set; }

        private Config config;
        private bool updated;
        private Vector3 targetPosition;
        private float targetAngle;

        private UnityEngine.Camera mainCamera;
        protected Pellabex.Parzival.Pooling.PoolManager pool;
        
        public virtual void Init(Entity entity, Pellabex.Parzival.Pooling.PoolManager poolManager)
        {
            this.pool = poolManager;

            // On a re-Init the old entity's handler is removed first, so a pooled view does not
            // keep following its previous entity.
            if (Initialized)
                InitReset();

            this.mainCamera = GameCamera.Instance.UnityCamera;

            Entity = entity;
            Entity.Updated += EntityOnUpdated;

            // isProjectile is only worked out for views that are not the user's mercenary.
            isUserMercenary = Entity is Mercenary && GameController.Instance.IsUserMercenary(Entity as Mercenary);

            if (!isUserMercenary)
                isProjectile = Entity is Projectile;

            config = ConfigManager.Config;

            // The first placement always snaps, so a new view does not slide from where it last
            // stood.
            SensoUpdate(true);

            Initialized = true;
        }

        protected virtual void InitReset()
        {
            Entity.Updated -= EntityOnUpdated;

            Initialized = false;
            Hidden = false;

            updated = false;
            targetPosition = Vector3.zero;
            targetAngle = 0;
        }

        protected virtual void EntityOnUpdated(Entity entity)
        {
            // The first update after Init snaps; later ones ease.
            SensoUpdate(!updated);

            updated = true;
        }

        protected virtual void SensoUpdate(bool hard = false)
        {
            var pos = GameController.Instance.ProcessMirrorCoordinates(Entity.Collider.Position.ToVector3());
            // A new target restarts easing from the view's current position, with the accumulator
            // at 0.
            if (pos != targetPosition)
            {
                m_lastUpdatedPosition = transform.position;
                m_LerpRateAcc = 0;
            }

            targetPosition = pos;
            targetAngle = -Entity.Angle;

            // process angle
            targetAngle = GameController.Instance.ProcessMirrorAngle(targetAngle);

            // With interpolation off, every update snaps, and Update returns early.
            if (hard || config.EntityViewInterpolation == false)
            {
                transform.position = targetPosition;
                m_lastUpdatedPosition = transform.position;
                m_LerpRateAcc = 0;

                transform.eulerAngles = new Vector3(0, targetAngle, 0);
            }
        }

        private Vector3 m_lastUpdatedPosition;
        private float m_LerpRateAcc;
        private bool isUserMercenary;
        private bool isProjectile;

        protected virtual void Update()
        {
            if (Initialized == false || config.EntityViewInterpolation == false)
                return;

            // The accumulator grows by 20 per second and is clamped to 1: at 60 fps it rises about
            // 0.33 per frame and reaches the target in three frames.
            var lerpRate = 20 * Time.deltaTime;
            m_LerpRateAcc += lerpRate;
            m_LerpRateAcc = Mathf.Clamp01(m_LerpRateAcc);

            transform.position = MathUtils.Lerp(m_lastUpdatedPosition, targetPosition, m_LerpRateAcc, Time.deltaTime);

            var euler = transform.eulerAngles;
            euler.y = MathUtils.LerpAngle(euler.y, targetAngle, m_LerpRateAcc, Time.deltaTime);
            transform.eulerAngles = euler;
        }

        public virtual void Show()
        {
            // Snaps to the current target, so a view shown again does not ease in from where it
            // was hidden.
            SensoUpdate(true);

            Hidden = false;
        }

        public virtual void Hide()
        {
            Hidden = true;
        }

        public void ForceUpdate(bool hard = false)
        {
            SensoUpdate(hard);
        }

        protected virtual void OnDestroy()
        {
            if (Entity == null)
                return;

            Entity.Updated -= EntityOnUpdated;
        }

        public virtual void Reset()
        {
        }

        public void Dispose()
        {
            this.SafeDestroy();
        }
        
        public virtual void Return()
        {
            // Falls back to the shared manager when Init was given no pool.
            if (pool != null)
            {
                pool.Return(this);
            }
            else
                OutpostGameObjectPoolManager.Instance.Return(this);
        }
    }
}
