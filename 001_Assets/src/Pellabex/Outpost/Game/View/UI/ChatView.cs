/*
 * Keeps the newest chat lines and shows them as one text block. AddMessage formats a line, drops
 * the oldest lines past the limit, then Refresh writes all lines joined by newlines into
 * messagesText. Init clears the list so a reused view starts empty, and Lines is a read-only
 * wrapper over the same list.
 */
using System.Collections.Generic;
using System.Text;
using Pellabex.Parzival.UI.View;
using Pellabex.Utils;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// The observers' chat in ObserverView: the last few lines, "user: message", the user's name in the line's
    /// colour (ObserverMessageProcessor adds chat messages and death bet results).
    /// </summary>
    public class ChatView : BaseUIView
    {
        /// <summary>
        /// {0} takes color.ToRGBAHex(), {1} the user name and {2} the message, so only the name is
        /// coloured.
        /// </summary>
        private const string LineFormat = "<color=#{0}>{1}</color>: {2}";

        [SerializeField] private TMP_Text messagesText;
        [SerializeField] private int maxMessageCount = 6;

        private readonly List<string> lines = new List<string>();

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public IList<string> Lines => lines.AsReadOnly();

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public override void Init(string id, BaseUIView parent = null)
        {
            base.Init(id, parent);

            lines.Clear();
            Refresh();
        }

        public void AddMessage(string userName, string message, Color color)
        {
            lines.Add(string.Format(LineFormat, color.ToRGBAHex(), userName, message));

            // Mathf.Max(1, ...) keeps at least the newest line even if maxMessageCount is set to 0
            // or below; with 6, a seventh message removes index 0 once.
            while (lines.Count > Mathf.Max(1, maxMessageCount))
            {
                lines.RemoveAt(0);
            }

            Refresh();
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private void Refresh()
        {
            if (messagesText == null)
            {
                return;
            }

            var builder = new StringBuilder();
            // Newlines go only between lines, so there is no trailing empty line; an empty list
            // sets the text to an empty string.
            for (var i = 0; i < lines.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append('\n');
                }

                builder.Append(lines[i]);
            }

            messagesText.text = builder.ToString();
        }
    }
}
