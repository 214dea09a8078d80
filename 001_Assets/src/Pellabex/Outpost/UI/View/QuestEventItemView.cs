/*
 * Pooled pop-up row that shows one quest's title, progress, reward and icon for five seconds and
 * then reports itself finished. SetQuest fills the row and arms a TimeManager timer keyed by the
 * quest id. When the timer fires, the row hides, drops its timer and raises QuestEventFinished so
 * its owner can return it to the pool. Reset clears the quest and timer id between uses, and
 * OnDestroy tears down a live timer and every subscriber.
 */
using System;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Pellabex.Outpost.UI.View
{
    public class QuestEventItemView : QuestView, IPoolable
    {
        public delegate void QuestEventFinishedHandler(QuestEventItemView source);

        public event QuestEventFinishedHandler QuestEventFinished;

        [SerializeField] private TMP_Text titleText;
        [SerializeField] private Image progressBar;
        [SerializeField] private TMP_Text progressTotalText;
        [SerializeField] private TMP_Text questPointRewardText;
        [SerializeField] private Image contractIconImage;

        private string timerId;

        public override void Init(string id, BaseUIView parent)
        {
            // Pooled instances pass through Init again on reuse, so base setup runs only the first
            // time; the row always starts hidden until SetQuest enables it.
            if (!Initialised)
            {
                base.Init(id, parent);
            }
            Hide();
        }

        public override void Reset()
        {
            Quest = null; 
            timerId = null;
        }

        public override void Dispose()
        {
            this.SafeDestroy();
        }

        public void SetQuest(Quest quest)
        {
            Quest = quest;
            
            // Quests without an icon fall back to the kill icon; for example, Icon "Loot" loads
            // ui_contracticon_loot.png from the initial bundle.
            var iconName = string.IsNullOrEmpty(Quest.Icon) ? "kill" : Quest.Icon.ToLower();

            var iconPath = string.Format("ui_contracticon_{0}.png", iconName);
            var icon =  Parzival.Assets.AssetManager.LoadFromBundleAndPath<Sprite>("initial", $"Assets/Outpost/Textures/UI/ContractIcons/{iconPath}");
            contractIconImage.sprite = icon;
            
            // A fresh row takes the quest id as its timer id. A row refreshed while showing first
            // stops and unhooks its running timer, so the five-second window restarts instead of
            // stacking callbacks.
            if (string.IsNullOrEmpty(timerId))
            {
                timerId = $"{Quest.QuestId}";
            }
            else
            {
                TimeManager.StopTimer(timerId);
                TimeManager.UnregisterTimerCallback(timerId, ShowTimerCallback);
            }
            
            SetLegend();

            TimeManager.StartTimer(timerId, 5f);
            TimeManager.RegisterTimerCallback(timerId, ShowTimerCallback);
            
            Enable();
        }

        private void SetLegend()
        {
            // The format arguments follow which requirement lists are non-empty, with class names
            // placed before weapon ids when both are present.
            if (Quest.RequiredClassIds.Length > 0 && Quest.RequiredWeaponIds.Length > 0)
            {
                LocalisationManager.ApplyFormattedLocaleId(titleText, Quest.TitleLocaleId, Quest.Goals,ParseClassLocales(), ParseWeaponIds());
            }
            else if (Quest.RequiredClassIds.Length > 0)
            {
                LocalisationManager.ApplyFormattedLocaleId(titleText, Quest.TitleLocaleId, Quest.Goals,ParseClassLocales());
            }
            else if (Quest.RequiredWeaponIds.Length > 0)
            {
                LocalisationManager.ApplyFormattedLocaleId(titleText, Quest.TitleLocaleId, Quest.Goals, ParseWeaponIds());
            }
            else
            {
                LocalisationManager.ApplyFormattedLocaleId(titleText, Quest.TitleLocaleId, Quest.Goals);
            }

            LocalisationManager.ApplyLiteral(progressTotalText, $"{Quest.Progression}/{Quest.Goals}");
            // The float cast makes the division fractional, so 3 of 10 goals fills 0.3 of the bar.
            progressBar.fillAmount = (float) Quest.Progression / Quest.Goals;
            questPointRewardText.text = Convert.ToString(Quest.QuestPoints);
        }

        private void ShowTimerCallback(string timerId, float intervalSeconds)
        {
            Hide();
            TimeManager.UnregisterTimerCallback(timerId, ShowTimerCallback);
            TimeManager.StopTimer(timerId);
            QuestEventFinished?.Invoke(this);
        }

        public void Enable()
        {
            gameObject?.SetActive(true);
        }

        public void Hide()
        {
            gameObject?.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (!string.IsNullOrEmpty(timerId))
            {
                TimeManager.StopTimer(timerId);
                TimeManager.UnregisterTimerCallback(timerId, ShowTimerCallback);
            }

            if (QuestEventFinished != null)
            {
                // Iterating a snapshot of the invocation list lets each handler be removed inside
                // the loop, leaving no subscriber referenced by the destroyed row.
                foreach(var handler in QuestEventFinished.GetInvocationList()) 
                {
                    QuestEventFinished -= (QuestEventFinishedHandler)handler;
                }
            }
        }
    }
}
