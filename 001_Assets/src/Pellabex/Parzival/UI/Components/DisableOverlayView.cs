/*
 * Raises EventMouseDown through EventManager on a mouse down over the overlay; PopupView listens
 * to close itself.
 */
using Pellabex.Parzival.Event;
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;

namespace Pellabex.Parzival.UI.Components
{
	public class DisableOverlayView : BaseUIView
	{
		public const string EventMouseDown = "DisableOverlayView.MouseDown";

		[UsedImplicitly]
		public void MouseDown()
		{
			EventManager.Dispatch(this, EventMouseDown);
		}
	}
}
