/*
 * Declares GuildPanelView as a subclass of RootPanelView with no members of its own.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
	public class GuildPanelView : RootPanelView
	{
	}
}
