/*
 * Builds a kill feed. FragView keeps up to five FragItemView rows, each showing a killer and a
 * victim name in rich-text colours. New rows come from the object pool. Once five exist, the
 * oldest row is recycled instead, and the newest row is always moved to the top of the hierarchy.
 * Each row counts frames and raises Completed, and FragView responds by hiding the row while
 * keeping it in its list for reuse.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Pellabex.Outpost.Game.View.UI
{
    public class FragItemView : BaseUIView
    {
        [SerializeField] private TextMeshProUGUI bodyTextKiller;
        [SerializeField] private TextMeshProUGUI bodyTextVictim;

        [SerializeField] private Color32 friendlyTextColor;
        [SerializeField] private Color32 enemyTextColor;
        [SerializeField] private Color32 playerTextColor;

        /// <summary>
        /// TextMeshPro colour tag template, with {0} taking the hex colour and {1} the user name.
        /// </summary>
        private const string TextLocale = "<color=#{0}>{1}</color>";

        private const float Duration = 3f;
        /// <summary>
        /// Lifetime is counted in frames, not in time.
        /// </summary>
        private int lifeFrames;

        private bool complete;

        public delegate void FragItemCompletedEventHandler(FragItemView view);
        public event FragItemCompletedEventHandler Completed;

        protected override void Awake()
        {
            base.Awake();

            Init(gameObject.name, null);
        }

        /// <summary>
        /// Colours the first name friendly and the second enemy when friendly is true, and the
        /// reverse when it is false. A name equal to the local user's name overrides either colour
        /// with playerTextColor. It also restarts the lifetime, which lets a recycled row show
        /// again.
        /// </summary>
        public void SetContent(string id, BaseUIView parent, string userName0, string userName1, bool friendly)
        {
            string hexValue0;
            string hexValue1;

            if (friendly)
            {
                hexValue0 = ((Color)friendlyTextColor).ToRGBAHex();
                hexValue1 = ((Color)enemyTextColor).ToRGBAHex();
            }
            else
            {
                hexValue0 = ((Color)enemyTextColor).ToRGBAHex();
                hexValue1 = ((Color)friendlyTextColor).ToRGBAHex();
            }

            if (userName0 == AppUser.Instance.Name)
            {
                hexValue0 = ((Color)playerTextColor).ToRGBAHex();
            }

            if (userName1 == AppUser.Instance.Name)
            {
                hexValue1 = ((Color)playerTextColor).ToRGBAHex();
            }

            bodyTextKiller.ApplyLocale(TextLocale, hexValue0, userName0);
            bodyTextVictim.ApplyLocale(TextLocale, hexValue1, userName1);

            lifeFrames = 0;

            complete = false;
        }

        private void Update()
        {
            if (complete)
            {
                return;
            }

            lifeFrames++;

            // Completes on the frame after lifeFrames passes 180 (3 * 60), which is three seconds
            // only at 60 frames per second.
            if (lifeFrames > Duration * 60)
            {
                Complete();
            }
        }

        /// <summary>
        /// Public, so a caller can end the row early. The complete flag stops Update from raising
        /// Completed again.
        /// </summary>
        public void Complete()
        {
            complete = true;

            Completed?.Invoke(this);
        }
    }
}

namespace Pellabex.Outpost.Game.View.UI
{
    public class FragView : BaseUIView
    {
        /// <summary>
        /// Ordered from oldest to newest, while the sibling order on screen runs newest first.
        /// </summary>
        private readonly System.Collections.Generic.List<FragItemView> fragItemViews = new System.Collections.Generic.List<FragItemView>();

        private const uint MaxItemCount = 5;

        protected override void LateAwake()
        {
            base.LateAwake();

            Init(gameObject.name, null);
        }

        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);

            EnableCanvas();
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);

            DisableCanvas();
        }

        /// <summary>
        /// With five rows already present, recycles the oldest at index 0 and moves it to the end
        /// of the list. Otherwise it takes a pooled row, subscribes to it once and parents it here.
        /// </summary>
        public void AddFrag(string userName0, string userName1, bool friendly)
        {
            FragItemView fragItemView;

            if (fragItemViews.Count >= MaxItemCount)
            {
                fragItemView = fragItemViews[0];

                fragItemViews.Remove(fragItemView);
                fragItemViews.Add(fragItemView);
            }
            else
            {
                fragItemView = OutpostGameObjectPoolManager.Instance.Get<FragItemView>();

                fragItemView.Completed += FragItemViewOnCompleted;

                fragItemViews.Add(fragItemView);

                fragItemView.transform.SetParent(transform, false);
            }

            fragItemView.SetContent(fragItemView.name, this, userName0, userName1, friendly);

            // Puts the newest row at the top and activates it, which also reshows a recycled row
            // that Completed had hidden.
            fragItemView.transform.SetAsFirstSibling();
            fragItemView.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only hides the row. It stays in fragItemViews and keeps its subscription so AddFrag can
        /// reuse it.
        /// </summary>
        private static void FragItemViewOnCompleted(FragItemView fragItemView)
        {
            fragItemView.gameObject.SetActive(false);
        }
    }
}
