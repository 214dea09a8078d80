/*
 * Loops a loading spinner animation. One bullet view is placed under each child of
 * bulletPositions. The chamber is loaded one bullet per step with a backward turn, reset to zero
 * rotation, then fired bullet by bullet with a forward turn each, and after a pause the cycle
 * starts again. Each step is a GoKit tween flow whose completion handler calls the next step. The
 * steps share reloadCount, turnTarget and turnTemp, and every new flow is created after ClearTween
 * so only one is alive at a time.
 */
using System;
using System.Collections.Generic;
using Pellabex.Parzival.UI.View;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
    public class GunLoadingSpinnerView : BaseUIView
    {
        [SerializeField] private GameObject bulletObject;
        [SerializeField] private GameObject bulletHolder;
        [SerializeField] private GameObject bulletPositions;

        [SerializeField] private GoEaseType turnEase;
        [SerializeField] private float turnDuration;
        [SerializeField] private float bulletLoadDelay;

        private int bulletCount;
        private readonly List<LoadingBulletView> bulletList = new List<LoadingBulletView>();

        private GoTweenFlow turnTweenFlow;
        /// <summary>
        /// The angle driven by the tween. floatProp animates it by name, so it stays a public
        /// property with this name; SetRotation applies it.
        /// </summary>
        public float turnTemp { get; set; }
        private float turnTarget;
        /// <summary>
        /// Loading counts up to 6, then it is set to bulletCount and counts down as bullets fire.
        /// </summary>
        private int reloadCount;

        protected override void Awake()
        {
            base.Awake();

            Init(gameObject.name, null);
        }

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);
            SetupBullets();
            Reload();
        }

        private void SetupBullets()
        {
            // One bullet per child of bulletPositions. That child count, not the load limit of 6,
            // sets the turn step and the number of bullets fired.
            bulletCount = bulletPositions.transform.childCount;

            for (int i = 0; i < bulletCount; i++)
            {
                GameObject bullet = Instantiate(bulletObject);
                bullet.transform.SetParent(bulletPositions.transform.GetChild(i).transform);
                bullet.transform.localPosition = Vector3.zero;
                bulletList.Add(bullet.GetComponent<LoadingBulletView>());
            }
        }

        private void Reload()
        {
            // Six loads make up the loading phase. After the sixth, the chamber snaps to zero
            // rotation and firing starts with bulletCount bullets.
            if (reloadCount < 6)
            {
                AddBullet();
            }
            else
            {
                reloadCount = bulletCount;
                turnTemp = 0;
                turnTarget = 0;
                SetRotation();
                Fire();
                return;
            }

            TurnChamber();
        }

        private void AddBullet()
        {
            reloadCount++;

            for (int i = 0; i < reloadCount; i++)
            {
                // Indices are clamped to the last slot. With 4 children and reloadCount 5, index 4
                // becomes 3, so extra loads reuse the final bullet.
                if (!bulletList[Mathf.Min(i, bulletCount - 1)].GetActive())
                {
                    bulletList[Mathf.Min(i, bulletCount - 1)].ShowBullet();
                }
            }
        }

        private void TurnChamber()
        {
            ClearTween();

            turnTweenFlow = new GoTweenFlow();

            if (reloadCount < 6)
            {
                // Integer division. With 6 children each load turns the chamber back by 60
                // degrees.
                turnTarget -= 360 / bulletCount;
            }

            GoTweenConfig goTweenConfig = new GoTweenConfig
            {
                easeType = turnEase
            };
            goTweenConfig.floatProp(nameof(turnTemp), turnTarget);
            goTweenConfig.onUpdate(OnTurnUpdate);

            turnTweenFlow.setOnCompleteHandler(OnTurnComplete);
            // The turn starts after bulletLoadDelay. Its completion calls Reload for the next
            // load.
            turnTweenFlow.insert(bulletLoadDelay, Go.to(this, turnDuration, goTweenConfig));
            turnTweenFlow.play();
        }

        private void OnTurnUpdate(AbstractGoTween obj)
        {
            SetRotation();
        }

        private void SetRotation()
        {
            Vector3 rotation = bulletHolder.transform.localRotation.eulerAngles;
            rotation.z = turnTemp;
            Vector3 offsetEuler = rotation;
            // The holder only turns by the remainder within one step. With a 60-degree step and
            // turnTemp -130, C# % gives -10.
            offsetEuler.z = turnTemp % (360f / bulletCount);

            bulletHolder.transform.localRotation = Quaternion.Euler(offsetEuler);
            bulletPositions.transform.localRotation = Quaternion.Euler(rotation);

            foreach (LoadingBulletView bulletView in bulletList)
            {
                // Each bullet gets the negated z of bulletPositions' euler angles, cancelling the
                // parent turn so the bullets keep their orientation.
                Vector3 nonRotation = bulletPositions.transform.localRotation.eulerAngles;
                nonRotation.z = -nonRotation.z;
                bulletView.gameObject.transform.localRotation = Quaternion.Euler(nonRotation);
            }
        }

        private void Fire()
        {
            ClearTween();
            FireBullet();
        }

        private void FireBullet()
        {
            if (reloadCount > 0)
            {
                turnTweenFlow = new GoTweenFlow();

                // Each shot turns the chamber forward by one step, in float, over a third of
                // turnDuration.
                turnTarget += 360f / bulletCount;

                GoTweenConfig goTweenConfig = new GoTweenConfig
                {
                    easeType = turnEase
                };
                goTweenConfig.floatProp(nameof(turnTemp), turnTarget);
                goTweenConfig.onUpdate(OnTurnUpdate);

                turnTweenFlow.setOnCompleteHandler(OnFireComplete);
                turnTweenFlow.insert(0, Go.to(this, turnDuration / 3f, goTweenConfig));
                turnTweenFlow.play();

                // Decremented before OnFireComplete runs, so the handler hides the bullet at the
                // new count, from bulletCount-1 down to 0.
                reloadCount--;
            }
            else

            {
                CoolDown();
            }
        }

        private void CoolDown()
        {
            ClearTween();

            turnTweenFlow = new GoTweenFlow();

            // A tween with no properties acts as a plain timer of twice bulletLoadDelay before
            // loading starts again.
            GoTweenConfig goTweenConfig = new GoTweenConfig();
            turnTweenFlow.setOnCompleteHandler(OnCoolDownComplete);
            turnTweenFlow.insert(0, Go.to(this, bulletLoadDelay * 2, goTweenConfig));
            turnTweenFlow.play();
        }

        private void OnTurnComplete(AbstractGoTween obj)
        {
            ClearTween();
            Reload();
        }

        private void OnFireComplete(AbstractGoTween obj)
        {
            bulletList[reloadCount].HideBullet();
   
            ClearTween();
            FireBullet();
        }

        private void OnCoolDownComplete(AbstractGoTween obj)
        {
            ClearTween();
            Reload();
        }

        private void ClearTween()
        {
            if (turnTweenFlow == null)
            {
                return;
            }

            turnTweenFlow.destroy();
            turnTweenFlow = null;
        }

        private void DestroyBullets()
        {
            if (bulletList.Count <= 0)
            {
                return;
            }

            // Runs backward so RemoveAt never shifts an entry that has not been visited yet.
            for (int i = bulletList.Count; i > 0; i--)
            {
                Destroy(bulletList[i-1].gameObject);
                bulletList.RemoveAt(i-1);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stops the running flow so no completion handler fires on the destroyed view.
            ClearTween();
            DestroyBullets();
        }
    }
}
