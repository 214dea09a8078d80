/*
 * On Awake the view sets a static Instance and hooks the SnapScrollRect's snap events. It holds
 * back Init until bootstrap is done: Init runs at once on Start if the app is already
 * bootstrapped, or otherwise on the first BootstrapComplete. Init wires each serialized panel in
 * as a child view, so the base class's recursive Show, Hide, Enable and Disable reach them.
 * GoToRootPanel drives paging, and every page change passes through the two snap handlers, which
 * keep CurrentRootPanel up to date and dispatch the events.
 */
using Pellabex.Outpost.Bootstrap;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.UI.Scroll;
using Pellabex.Parzival.UI.View;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
    /// <summary>
    /// Root of the main menu (Main scene). It pages between the root panels (main menu, squad, shop: RootPanelViews)
    /// with a SnapScrollRect, one page per RootPanel value, and initialises the menu's panels and widgets once the app
    /// is bootstrapped (AppUser is known then).
    /// Page changes are announced as "OutpostView.PanelSnapStart" (data0 the old page, data1 the new page) and
    /// "OutpostView.PanelSnapEnd" (data0 the page now shown), both as ints; RootPanelView, UserCurrencyPanelView and the
    /// analytics listen.
    /// </summary>
    public class OutpostView : BaseUIView
    {
        public const string EventPanelSnapStart = "OutpostView.PanelSnapStart";
        public const string EventPanelSnapEnd = "OutpostView.PanelSnapEnd";

        /// <summary>
        /// Any of these references may be left empty in the scene; InitChild skips a missing one.
        /// </summary>
        [SerializeField] private SnapScrollRect snapScrollRect;
        [SerializeField] private MainMenuPanelView mainMenuPanelView;
        [SerializeField] private SquadPanelView squadPanelView;
        [SerializeField] private ShopPanelView shopPanelView;
        [SerializeField] private GuildPanelView guildPanelView;
        [SerializeField] private UserInfoPanelView userInfoPanelView;
        [SerializeField] private UserCurrencyPanelView userCurrencyPanelView;
        [SerializeField] private ArenaView arenaView;
        [SerializeField] private DefaultRewardPanelView defaultRewardPanelView;
        [SerializeField] private FreeRewardPanelView freeRewardPanelView;
        [SerializeField] private VictoryRewardPanelView victoryRewardPanelView;

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public static OutpostView Instance { get; private set; }

        /// <summary>
        /// Follows the scroll's item index. With no SnapScrollRect it starts as Shop, the enum's
        /// default, until GoToRootPanel moves it.
        /// </summary>
        public RootPanel CurrentRootPanel { get; private set; }

        // Unity messages //////////////////////////////////////////////////////////////////////////////////////////////

        protected override void Awake()
        {
            base.Awake();

            // The most recently awakened view wins. OnDestroy clears Instance only while it still
            // points here, so a newer view is not wiped out.
            Instance = this;

            if (snapScrollRect != null)
            {
                snapScrollRect.SnapStart += SnapScrollRectOnSnapStart;
                snapScrollRect.SnapEnd += SnapScrollRectOnSnapEnd;
                // Item indices map straight onto RootPanel values, so the scroll items must stay
                // in the enum's order.
                CurrentRootPanel = (RootPanel) snapScrollRect.ItemIndex;
            }
        }

        protected override void LateAwake()
        {
            base.LateAwake();

            // Start runs after every Awake. When the Main scene loads after bootstrap, Init can
            // run now; otherwise it waits for BootstrapComplete.
            if (OutpostApp.Instance != null && OutpostApp.Instance.Bootstrapped)
            {
                Init(gameObject.name);
            }
            else
            {
                BootstrapManager.BootstrapComplete += BootstrapManagerOnBootstrapComplete;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The view may be destroyed before bootstrap completes, so the pending handler is
            // removed here as well; removing one that was never added does nothing.
            BootstrapManager.BootstrapComplete -= BootstrapManagerOnBootstrapComplete;

            if (snapScrollRect != null)
            {
                snapScrollRect.SnapStart -= SnapScrollRectOnSnapStart;
                snapScrollRect.SnapEnd -= SnapScrollRectOnSnapEnd;
            }

            if (Instance == this)
            {
                Instance = null;
            }
        }

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public override void Init(string id, BaseUIView parent = null)
        {
            // Base Init runs first: on a second call it resets the view, back button registration
            // included, before the children are initialised again.
            base.Init(id, parent);

            InitChild(mainMenuPanelView);
            InitChild(squadPanelView);
            InitChild(shopPanelView);
            InitChild(guildPanelView);
            InitChild(userInfoPanelView);
            InitChild(userCurrencyPanelView);
            InitChild(arenaView);
            InitChild(defaultRewardPanelView);
            InitChild(freeRewardPanelView);
            InitChild(victoryRewardPanelView);

            Debug.Log($"[OutpostView.Init] main menu on {CurrentRootPanel}");
        }

        /// <summary>
        /// Pages to the panel (snapping the scroll when there is one).
        /// </summary>
        public void GoToRootPanel(RootPanel rootPanel)
        {
            if (snapScrollRect != null)
            {
                // The scroll moves the page itself; updating CurrentRootPanel is left to the
                // SnapEnd handler subscribed in Awake.
                snapScrollRect.SetItemIndex((int) rootPanel);
                return;
            }

            // Without a scroll, asking for the page already shown dispatches nothing.
            if (rootPanel == CurrentRootPanel)
            {
                return;
            }

            // The handlers are called directly so listeners see the same start/end pair: going
            // from Main to Squad gives PanelSnapStart with 1 and 2, then PanelSnapEnd with 2.
            SnapScrollRectOnSnapStart((int) CurrentRootPanel, (int) rootPanel);
            SnapScrollRectOnSnapEnd((int) rootPanel);
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private void InitChild(BaseUIView view)
        {
            if (view == null)
            {
                return;
            }

            // Each child is initialised with this view as parent and its game object name as id,
            // then listed so that the recursive Show, Hide, Enable and Disable reach it.
            view.Init(view.gameObject.name, this);
            AddChildrenUIView(view);
        }

        private void BootstrapManagerOnBootstrapComplete()
        {
            // The handler runs once: it removes itself before initialising.
            BootstrapManager.BootstrapComplete -= BootstrapManagerOnBootstrapComplete;

            // Init may already have run, for example from LateAwake; a second Init would reset the
            // view and initialise every child again.
            if (!Initialised)
            {
                Init(gameObject.name);
            }
        }

        private void SnapScrollRectOnSnapStart(int oldItemIndex, int newItemIndex)
        {
            EventManager.Dispatch(this, EventPanelSnapStart, oldItemIndex, newItemIndex);
        }

        private void SnapScrollRectOnSnapEnd(int itemIndex)
        {
            // Set before dispatching, so listeners that read CurrentRootPanel on PanelSnapEnd see
            // the new page.
            CurrentRootPanel = (RootPanel) itemIndex;

            EventManager.Dispatch(this, EventPanelSnapEnd, itemIndex);
        }
    }
}
