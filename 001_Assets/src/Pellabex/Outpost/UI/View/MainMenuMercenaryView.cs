/*
 * Shows the user's selected mercenary in a RawImage through a RenderTextureRenderer and rebuilds
 * the renderer whenever SelectedMercenary changes. The image stays disabled from Awake until Show
 * or a Refresh that renders something. Enabling or disabling the component also switches the
 * renderer's game object, and tap and drag callbacks are passed on to the renderer.
 */
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Outpost.Model;

namespace Pellabex.Outpost.UI.View
{
    public class MainMenuMercenaryView : BaseUIView
    {
        [SerializeField]
        private RawImage mercenaryImage;
        
        private RenderTextureRenderer renderTextureRenderer;
        private bool dragging;

        protected override void Awake()
        {
            base.Awake();
            // The image stays hidden until Show or a Refresh that renders something.
            mercenaryImage.enabled = false;
        }

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);
            // Needs AppUser.Instance to exist at Init; the handler is removed in InternalDispose.
            AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;

            Refresh();
        }

        private void AppUserOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "SelectedMercenary":
                    Refresh();
                    break;
            }
        }

        private void OnDisable()
        {
            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.gameObject.SetActive(false);
            }
        }
        
        private void OnEnable()
        {
            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.gameObject.SetActive(true);
            }
        }

        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);
            mercenaryImage.enabled = true;
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);
            mercenaryImage.enabled = false;
        }

        private void Refresh()
        {
            // Without a user or a selected mercenary, any existing renderer is left as it is.
            if (AppUser.Instance == null || AppUser.Instance.SelectedMercenary == null)
            {
                return;
            }
            // The old renderer is destroyed before a new one is made, so only one is kept.
            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.SafeDestroy();
            }
            // Forces a layout pass so the rect is current; the texture size is the rect size
            // rounded up, e.g. 200.4 by 300 gives 201 by 300.
            Canvas.ForceUpdateCanvases();
            var rect = mercenaryImage.rectTransform.rect;
            renderTextureRenderer = RenderTextureRenderer.CreateMercenaryRenderer(AppUser.Instance.SelectedMercenary.CmClass, mercenaryImage, Mathf.CeilToInt(rect.width), Mathf.CeilToInt(rect.height), 150f, true);
            mercenaryImage.enabled = true;
        }

        public override void InternalDispose()
        {
            base.InternalDispose();
            AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;

            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.SafeDestroy();
                renderTextureRenderer = null;
            }
        }

        [UsedImplicitly]
        public void OnClick()
        {
            // A click does nothing while the view is inactive or while a drag is under way.
            if (!Active || dragging)
            {
                return;
            }
            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.TriggerMercenaryTapAnimation();
            }
        }

        [UsedImplicitly]
        public void OnBeginDrag()
        {
            // Set before forwarding, so OnClick ignores taps until OnEndDrag clears it.
            dragging = true;
            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.BeginDrag();
            }
        }

        [UsedImplicitly]
        public void OnEndDrag()
        {
            dragging = false;
            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.EndDrag();
            }
        }
    }
}
