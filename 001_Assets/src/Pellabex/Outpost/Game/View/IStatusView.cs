namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// An entity view with an overhead status widget (health bar, item status) that others may hide while they show
    /// their own box over the entity (TutorialPopupBoxTracker).
    /// </summary>
    public interface IStatusView
    {
        void HideStatus();

        void ShowStatus();
    }
}
