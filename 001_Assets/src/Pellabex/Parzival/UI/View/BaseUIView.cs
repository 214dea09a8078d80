using System;
using System.Collections.Generic;
using System.Reflection;
using Pellabex.Parzival.Input;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using UnityEngine;

namespace Pellabex.Parzival.UI.View
{
    /// <summary>
    /// Base of every UI view (panels, popups, HUD widgets, pooled UI items).
    /// A view is Init'ed with an id and an optional parent view; it keeps a list of child views that Show/Hide and
    /// Enable/Disable reach when called recursively. The flags are the view's state; what showing or enabling means on
    /// screen (game object active, canvas on, buttons interactable, tweens) is left to each subclass:
    ///  - Active: the view takes input (Enable/Disable); handlers return early when it is false.
    ///  - Hidden: the view was hidden (Show/Hide).
    ///  - Busy: the view (or one of its ancestors) waits for something, e.g. a web request (StartBusy/StopBusy).
    ///  - Disposed: the view is gone or going (Dispose/InternalDispose, or its game object was destroyed).
    /// A view that overrides OnAndroidBackButton is asked about the Android back button while it is initialised; the
    /// most recently initialised such view is asked first (AndroidBackButtonManager priority). It returns false when it
    /// handled the button and nobody else should.
    /// Views are IPoolable so that OutpostGameObjectPoolManager can pool them: Reset clears a pooled view, Dispose
    /// destroys it.
    /// </summary>
    public class BaseUIView : MonoBehaviour, IPoolable
    {
        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public string Id { get; private set; }

        public BaseUIView Parent { get; private set; }

        public object ExtraData { get; set; }

        public bool Initialised { get; private set; }

        /// <summary>
        /// True even before Init, so a view takes input until it is disabled.
        /// </summary>
        public bool Active { get; private set; } = true;

        public bool Hidden { get; private set; }

        /// <summary>
        /// True when this view's own flag or any ancestor's is set, so StartBusy on a panel makes
        /// every descendant report busy. The Parent != this check stops a self-parented view from
        /// recursing.
        /// </summary>
        public bool Busy => busy || (Parent != null && Parent != this && Parent.Busy);

        public bool Disposed { get; private set; }

        public RectTransform RectTransform => rectTransform;

        // Protected properties ////////////////////////////////////////////////////////////////////////////////////////

        protected RectTransform rectTransform;

        // Private properties //////////////////////////////////////////////////////////////////////////////////////////

        private static int androidBackButtonPriorityCounter;

        private readonly List<BaseUIView> children = new List<BaseUIView>();
        private Canvas canvas;
        private bool busy;
        private Func<bool> androidBackButtonCallback;

        // Unity messages //////////////////////////////////////////////////////////////////////////////////////////////

        protected virtual void Awake()
        {
            // canvas may be null; EnableCanvas and DisableCanvas check for that.
            rectTransform = GetComponent<RectTransform>();
            canvas = GetComponent<Canvas>();
        }

        private void Start()
        {
            // Unity calls Start once, after the Awake calls, so LateAwake can rely on other
            // components' Awake results.
            LateAwake();
        }

        /// <summary>
        /// Called once after every Awake of the scene or prefab has run (on Start); views that initialise themselves
        /// do it here or in Awake.
        /// </summary>
        protected virtual void LateAwake()
        {
        }

        protected virtual void OnDestroy()
        {
            // A view that was never initialised has nothing to dispose
            if (Initialised && !Disposed)
            {
                // Subclasses overriding OnDestroy must call base, or a destroyed view stays
                // registered for the back button and in its parent's children.
                InternalDispose();
            }
        }

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public virtual void Init(string id, BaseUIView parent = null)
        {
            if (Initialised)
            {
                // Re-init clears the old state and back-button registration first, so the view
                // registers again with a new, higher priority.
                InitReset();
            }

            Id = id;
            // Only records the parent. Call the parent's AddChildrenUIView for recursive Show,
            // Hide, Enable and Disable to reach this view.
            Parent = parent;
            Active = true;
            Initialised = true;

            RegisterAndroidBackButton();
        }

        public virtual void Show(bool animated = false, bool recursively = true)
        {
            // The flag is set before the children are visited, and children always recurse fully.
            Hidden = false;

            if (!recursively)
            {
                return;
            }

            foreach (var child in GetLiveChildren())
            {
                child.Show(animated, true);
            }
        }

        public virtual void Hide(bool animated = false, bool recursively = true)
        {
            Hidden = true;

            if (!recursively)
            {
                return;
            }

            foreach (var child in GetLiveChildren())
            {
                child.Hide(animated, true);
            }
        }

        public virtual void Enable(bool recursively = true)
        {
            Active = true;

            if (!recursively)
            {
                return;
            }

            foreach (var child in GetLiveChildren())
            {
                child.Enable(true);
            }
        }

        public virtual void Disable(bool recursively = true)
        {
            Active = false;

            if (!recursively)
            {
                return;
            }

            foreach (var child in GetLiveChildren())
            {
                child.Disable(true);
            }
        }

        public void AddChildrenUIView(BaseUIView child)
        {
            // Null or self is ignored and duplicates are skipped, so adding the same child twice
            // is harmless.
            if (child == null || child == this)
            {
                Debug.LogWarning($"[BaseUIView.AddChildrenUIView] {name} ignores a missing child view");
                return;
            }

            if (!children.Contains(child))
            {
                children.Add(child);
            }
        }

        public void RemoveChildrenUIView(BaseUIView child)
        {
            children.Remove(child);
        }

        public void StartBusy()
        {
            // Sets only this view's flag. Descendants see it through Busy; ancestors do not.
            busy = true;
        }

        public void StopBusy()
        {
            busy = false;
        }

        /// <summary>
        /// Pooled views: clears the view's state before it is handed out again (see PoolableResetType).
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Releases the view now and destroys its game object.
        /// </summary>
        public virtual void Dispose()
        {
            // A second call does nothing.
            if (Disposed)
            {
                return;
            }

            // Runs before destroying, so OnDestroy finds Disposed set and skips a second
            // InternalDispose.
            InternalDispose();

            this.SafeDestroy();
        }

        /// <summary>
        /// Releases what the view holds (handlers, tweens, back button, its place among its parent's children).
        /// Runs once, from Dispose or when the game object is destroyed.
        /// </summary>
        public virtual void InternalDispose()
        {
            // Set first, so anything reached while releasing sees the view as disposed. Children
            // are dropped from the list but not disposed.
            Disposed = true;

            UnregisterAndroidBackButton();

            if (Parent != null)
            {
                Parent.RemoveChildrenUIView(this);
            }

            children.Clear();
        }

        // Protected methods ///////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Puts the view back to its state before Init; called by Init when the view is initialised again.
        /// </summary>
        protected virtual void InitReset()
        {
            // Leaves Parent, children and Disposed as they are; Init sets Parent and Initialised
            // again right after.
            Initialised = false;
            Active = true;
            Hidden = false;
            busy = false;
            ExtraData = null;

            UnregisterAndroidBackButton();
        }

        /// <summary>
        /// Android back button: return false when the view handled it and nobody else should.
        /// </summary>
        protected virtual bool OnAndroidBackButton()
        {
            // Only a subclass override registers with AndroidBackButtonManager; this body is the
            // not-handled default.
            return true;
        }

        /// <summary>
        /// Disables the parent view (and its children when recursively), and each ancestor above it when allAncestors.
        /// </summary>
        protected void DisableParent(bool recursively = true, bool allAncestors = true)
        {
            var ancestor = Parent;
            while (ancestor != null)
            {
                ancestor.Disable(recursively);

                // With allAncestors false, only the direct parent changes.
                if (!allAncestors)
                {
                    break;
                }

                ancestor = ancestor.Parent;
            }
        }

        /// <summary>
        /// Undoes DisableParent.
        /// </summary>
        protected void EnableParent(bool recursively = true, bool allAncestors = true)
        {
            var ancestor = Parent;
            while (ancestor != null)
            {
                ancestor.Enable(recursively);

                if (!allAncestors)
                {
                    break;
                }

                ancestor = ancestor.Parent;
            }
        }

        protected void EnableCanvas()
        {
            if (canvas != null)
            {
                canvas.enabled = true;
            }
        }

        protected void DisableCanvas()
        {
            if (canvas != null)
            {
                canvas.enabled = false;
            }
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private List<BaseUIView> GetLiveChildren()
        {
            // copy: a child may add or remove views while it is shown or hidden
            var liveChildren = new List<BaseUIView>(children.Count);
            foreach (var child in children)
            {
                // Skips children whose game objects were destroyed (Unity null) but not removed
                // from the list.
                if (child != null)
                {
                    liveChildren.Add(child);
                }
            }

            return liveChildren;
        }

        private void RegisterAndroidBackButton()
        {
            // Registers once per Init, and only for views that override OnAndroidBackButton. The
            // static counter never goes down, so a later Init always outranks earlier ones.
            if (androidBackButtonCallback != null || !OverridesAndroidBackButton())
            {
                return;
            }

            androidBackButtonCallback = AndroidBackButtonManagerOnBackButton;
            AndroidBackButtonManager.Register(androidBackButtonCallback, ++androidBackButtonPriorityCounter);
        }

        private void UnregisterAndroidBackButton()
        {
            if (androidBackButtonCallback == null)
            {
                return;
            }

            AndroidBackButtonManager.Unregister(androidBackButtonCallback);
            androidBackButtonCallback = null;
        }

        private bool OverridesAndroidBackButton()
        {
            // NonPublic finds the protected method. On an override, DeclaringType is the class
            // that overrides it, which is not BaseUIView.
            var method = GetType().GetMethod(nameof(OnAndroidBackButton), BindingFlags.Instance | BindingFlags.NonPublic);
            return method != null && method.DeclaringType != typeof(BaseUIView);
        }

        private bool AndroidBackButtonManagerOnBackButton()
        {
            if (Disposed)
            {
                // Disposed views report not processed, so the manager moves on to the next
                // callback.
                return false;
            }

            // the manager stops at a callback that returns true (processed)
            return !OnAndroidBackButton();
        }
    }
}
