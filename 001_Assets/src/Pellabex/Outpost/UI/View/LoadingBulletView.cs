/*
 * Fades a bullet image in and scales it from initialScale to 1 with a GoKit tween. The tween
 * writes alphaTarget and scaleTarget by property name, and OnTweenUpdate copies them onto the
 * image alpha and the transform scale. HideBullet and OnDestroy stop the tween and reset the image
 * and the scale.
 */
using Pellabex.Parzival.UI.View;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class LoadingBulletView : BaseUIView
    {
        [SerializeField]
        Image bulletImage;

        [SerializeField]
        float duration;

        [SerializeField]
        float initialScale;

        /// <summary>
        /// Public because the tween finds it by the name "alphaTarget", so renaming it breaks the
        /// animation.
        /// </summary>
        public float alphaTarget
        {
            get;
            set;
        }

        public float scaleTarget
        {
            get;
            set;
        }

        GoTween alphaTween; 

        private bool bulletActive;

        void Start()
        {
            ColorUtils.SetImageTransparency(bulletImage, 0);
        }

        public void ShowBullet()
        {
            bulletActive = true;
            // Scale restarts from initialScale on each show, while alpha tweens from its current
            // value, which is 0 after Start or HideBullet.
            scaleTarget = initialScale;
            GoTweenConfig goTweenConfig = new GoTweenConfig();
            goTweenConfig.floatProp("alphaTarget", 1);
            goTweenConfig.floatProp("scaleTarget", 1);

            goTweenConfig.easeType = GoEaseType.CircOut;
            
            goTweenConfig.onUpdate(OnTweenUpdate);
            // The tween is kept so that ClearTween can destroy it on hide or destroy.
            alphaTween = Go.to(this, duration, goTweenConfig);
        }

        public bool GetActive()
        {
            return bulletActive;
        }

        public void HideBullet()
        {
            ClearTween();

            alphaTarget = 0;
            bulletActive = false;
            ColorUtils.SetImageTransparency(bulletImage, 0f);
        }

        void OnTweenUpdate(AbstractGoTween obj)
        {
            ColorUtils.SetImageTransparency(bulletImage, alphaTarget);
            transform.localScale = new Vector3(scaleTarget, scaleTarget, scaleTarget);
        }

        /// <summary>
        /// Scale is reset to one even when there is no tween to clear.
        /// </summary>
        void ClearTween()
        {
            transform.localScale = Vector3.one;
            if (alphaTween == null)
            {
                return;
            }
            alphaTween.destroy();
            alphaTween = null;
        }

        protected override void OnDestroy()
        {
            ClearTween();
            base.OnDestroy();
        }
    }
}
