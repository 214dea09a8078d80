using System.Collections.Generic;
using System.Text;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// The observers' team bets in ObserverView (shown by ObserverView.ShowBetPanel): how many bets each team has and
    /// who bet last (teams are numbered from 1). The server announces every bet (ObserverMessageProcessor.ProcessTeamBetMessage).
    /// </summary>
    public class BetPanelView : BaseUIView
    {
        private const string LastBetFormat = "{0} +{1}";

        [SerializeField] private TMP_Text teamBetsText;
        [SerializeField] private TMP_Text lastBetText;

        /// <summary>
        /// Sorted by team index, so the list reads in team order.
        /// </summary>
        private readonly SortedDictionary<uint, uint> teamBetCounts = new SortedDictionary<uint, uint>();

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public override void Init(string id, BaseUIView parent = null)
        {
            base.Init(id, parent);

            // Init starts a fresh tally and clears the last bet line.
            teamBetCounts.Clear();

            if (lastBetText != null)
            {
                lastBetText.text = string.Empty;
            }

            Refresh();
        }

        public uint GetTeamBetCount(uint teamIndex)
        {
            uint count;
            // A team with no bets yet counts 0.
            return teamBetCounts.TryGetValue(teamIndex, out count) ? count : 0;
        }

        /// <summary>
        /// userName put numBets bets on the team teamIndex (mercenaryCmId: the class index of the user's mercenary).
        /// </summary>
        public void ProcessTeamBet(uint teamIndex, string userName, byte mercenaryCmId, byte numBets)
        {
            // Bets add up per team. E.g. announcements of 3 and 2 on team 0 give 5.
            teamBetCounts[teamIndex] = GetTeamBetCount(teamIndex) + numBets;

            if (lastBetText != null)
            {
                // E.g. "name +3".
                lastBetText.text = string.Format(LastBetFormat, userName, numBets);
            }

            Refresh();
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private void Refresh()
        {
            if (teamBetsText == null)
            {
                return;
            }

            var builder = new StringBuilder();
            foreach (var teamBetCount in teamBetCounts)
            {
                if (builder.Length > 0)
                {
                    builder.Append('\n');
                }

                // Team index 0 shows as #1, e.g. "#1: 5".
                builder.Append('#').Append(teamBetCount.Key + 1).Append(": ").Append(teamBetCount.Value);
            }

            teamBetsText.text = builder.ToString();
        }
    }
}
