/*
 * Shows a player's name tag. Init sets up the base view, writes the username, and picks the text
 * colour and dog-tag sprite by whether the entry is the local user. It then fades the elements in.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
    public class UserDeployInfoView : BaseUIView
    {
        [SerializeField] private Image backgroundImage;
        [SerializeField] private TextMeshProUGUI usernameText;
        [SerializeField] private Image dogTagsImage;
        [SerializeField] private Sprite whiteDogTags;
        [SerializeField] private Sprite blueDogTags;
        [SerializeField] private Color opponentTextColor;
        [SerializeField] private Color userTextColor;

        public void Init(string id, BaseUIView parent, string username, bool isUser)
        {
            base.Init(id, parent);
            LocalisationManager.ApplyLiteral(usernameText, username);
            usernameText.color = isUser ? userTextColor : opponentTextColor;
            dogTagsImage.sprite = isUser ? blueDogTags : whiteDogTags;
            FadeIn();
        }

        private void FadeIn()
        {
            // The name and tags fade to full opacity over 0.25 seconds, ignoring time scale, while
            // the background stops at 0.42.
            usernameText.CrossFadeAlpha(1.0f, 0.25f, true);
            dogTagsImage.CrossFadeAlpha(1.0f, 0.25f, true);
            backgroundImage.CrossFadeAlpha(0.42f, 0.25f, true);
        }
    }
}
