using Pellabex.Outpost.Controller;
using Pellabex.Outpost.Controller.Command;
using Pellabex.Outpost.Error;
using Pellabex.Outpost.Localisation;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Service.Channel;
using Pellabex.Outpost.Service.Channel.Event.Request;
using Pellabex.Outpost.Service.Channel.Event.Response;
using Pellabex.Outpost.UI.Popup;
using Pellabex.Outpost.UI.View.Guild;
using Pellabex.Outpost.UI.View.Guild.Application;
using Pellabex.Outpost.UI.View.MapView;
using Pellabex.Parzival.Log;
using Pellabex.Parzival.Main;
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
