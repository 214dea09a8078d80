/*
 * Serializable request body that sends a token together with the maintenance-mode flag to be set.
 */
using Pellabex.Senso.Model.Net;
using System;

namespace Pellabex.Outpost.Model.Net
{
	[Serializable]
	public class MaintenanceModeRequest : WebServiceRequestData
	{
		public string Token;
		public bool MaintenanceMode;

		public MaintenanceModeRequest(string token, bool maintenanceMode)
		{
			Token = token;
			MaintenanceMode = maintenanceMode;
		}
	}
}
