/*
 * Shows a minimap on which the player picks where to deploy before a match, sends the chosen point
 * to the game server, and shows the match status, the countdowns and the player list. Init stores
 * the arena and the map, loads the named locations for this map, sets the texts, and then starts
 * InitMap. InitMap loads and sizes the minimap, waits a frame, derives the scale, subscribes to
 * clicks and sends a random first position. Clicks are converted from map-local anchored positions
 * to world coordinates by two inverse methods that share mapPixelsPerUnit and MapBorderSize.
 * Marker updates are skipped until the tutorial is complete.
 */
using System.Collections;
using Pellabex.Outpost.Levels.Data;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Net;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Math;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class MapDeployPanelView : BaseUIView
	{
		[SerializeField]
		private Image mapImage;

		[SerializeField]
		private RectTransform mapContainerRectTransform;

		[SerializeField]
		private RectTransform mapRectTransform;

		[SerializeField]
		private UIPointerClickHandler mapUIPointerClickHandler;

		[SerializeField]
		private RectTransform deployPositionRectTransform;

		[SerializeField]
		private TMP_Text statusText;

		[SerializeField]
		private TMP_Text deployUserLeftCountText;

		[SerializeField]
		private GameCountdownView countdownView;

		[SerializeField]
		private TMP_Text deploymentText;

		[SerializeField]
		private Button closeButton;

		[SerializeField]
		private TMP_Text cancelText;

		[SerializeField]
		private MapLocationView currentMapLocationView;

		[SerializeField]
		private GameObject mapLocationGameObjectPrefab;

		[SerializeField]
		private GameObject loadingSpinner;

		[SerializeField]
		private RectTransform playerListContainer;

		[SerializeField]
		private GameObject listItemUserDeployInfoGameObject;

		[SerializeField]
		private TextMeshProUGUI playersContainerTitle;

		[SerializeField]
		private TextMeshProUGUI gameModeTitle;

		[SerializeField]
		private TextMeshProUGUI gameModeDescription;

		public const string EventDeployScreen = "MapDeployPanelView.DeployScreen";

		/// <summary>
		/// World units of padding assumed on each side of the map image, so a 270-unit-wide map is
		/// drawn as 290 units.
		/// </summary>
		private const int MapBorderSize = 10;

		private Pellabex.Senso.Model.Config.CMArena cMArena;

		private Pellabex.Senso.Model.Map map;

		private LocationData locationData;

		private uint mapWidth;

		private uint mapHeight;

		private uint mapWidthWithBorder;

		private uint mapHeightWithBorder;

		/// <summary>
		/// Anchored units per world unit. It stays zero until InitMap sets it after its frame wait,
		/// and clicks are only handled after that point because the handler is subscribed later.
		/// </summary>
		private float mapPixelsPerUnit;

		/// <summary>
		/// Gates click handling. Init sets it through EnableDeployment, and callers can turn it off
		/// with DisableDeployment.
		/// </summary>
		private bool deploymentEnable;

		protected override void Awake()
		{
			base.Awake();

			// HideDeployPosition returns early during the tutorial, so there the marker keeps
			// whatever state Init gives it.
			HideDeployPosition();
			HideCountdown();
			// The count stays blank until UpdateDeployedMercenaryCount is first called.
			LocalisationManager.ApplyLiteral(deployUserLeftCountText, string.Empty);
		}

		/// <summary>
		/// Location data is found by the file name of the survival map, without its extension: a
		/// path ending in "desert.map" loads "Templates/desert/locationData.asset".
		/// </summary>
		public void Init(string id, BaseUIView parent, Pellabex.Senso.Model.Config.CMArena cMArena, Pellabex.Senso.Model.Map map)
		{
			Init(id, parent);

			this.cMArena = cMArena;
			this.map = map;

			string mapName = System.IO.Path.GetFileNameWithoutExtension(cMArena.SurvivalMapPath);

			locationData = AssetManager.LoadFromBundleAndPath<LocationData>("initial",
				$"Assets/Outpost/Templates/{mapName}/locationData.asset");

			// Map size in world units, cast to uint for the bounds checks and the bordered sizes
			// below.
			mapWidth = (uint)this.map.Width;
			mapHeight = (uint)this.map.Height;

			mapWidthWithBorder = mapWidth + MapBorderSize * 2;
			mapHeightWithBorder = mapHeight + MapBorderSize * 2;

			// The marker is visible only after the tutorial. During the tutorial, Show and Hide
			// return early and leave it hidden.
			deployPositionRectTransform.gameObject.SetActive(AppUser.Instance.TutorialComplete);

			LocalisationManager.ApplyLocaleId(statusText, "map_deploy_header_matchmaking");
			LocalisationManager.ApplyLocaleId(deploymentText,
				AppUser.Instance.TutorialComplete ? "map_deploy_countdown" : "map_deploy_countdown_tutorial");

			countdownView.gameObject.SetActive(true);

			// Tutorial players get no close button and so cannot leave from this screen.
			if (AppUser.Instance.TutorialComplete == false)
			{
				closeButton.gameObject.SetActive(false);
			}

			LocalisationManager.ApplyLocaleId(cancelText, "option_cancel");

			LocalisationManager.ApplyLocaleId(playersContainerTitle, "players_label");
			LocalisationManager.ApplyLocaleId(gameModeTitle, "battle_royale_mode_title");
			LocalisationManager.ApplyLocaleId(gameModeDescription, "battle_royale_mode_description");

			loadingSpinner.SetActive(true);

			EnableDeployment();

			// Dispatched with a null sender so that listeners know the deploy screen has opened.
			EventManager.Dispatch(null, EventDeployScreen);

			// Sizing reads the container's layout rect and needs a frame wait, so it runs as a
			// coroutine.
			CoroutineManager.Instance.StartExternalCoroutine(InitMap());
		}

		private IEnumerator InitMap()
		{
			Texture2D texture = AssetManager.LoadFromBundleAndPath<Texture2D>(cMArena.Id,
				$"Assets/Outpost/Levels/{cMArena.SurvivalSceneId}/minimap/mini_map.png");

			UIUtils.SetSpriteImage(mapImage, texture);

			float width = 0f;
			float height = 0f;

			// Fits the texture inside the container, less a border on each side, while keeping its
			// aspect ratio. A wide container is fitted by height: for an 800x600 container and a
			// 256x256 texture, height = 580 and width = 580.
			if (mapContainerRectTransform.rect.width / mapContainerRectTransform.rect.height > 1f)
			{
				height = mapContainerRectTransform.rect.height - MapBorderSize * 2f;
				width = height * texture.width / texture.height;
			}
			else
			{
				width = mapContainerRectTransform.rect.width - MapBorderSize * 2f;
				height = width * texture.height / texture.width;
			}

			mapRectTransform.sizeDelta = new Vector2(width, height);

			// Waits so that the new sizeDelta has been applied before the scale is derived from
			// it.
			yield return new WaitForEndOfFrame();

			// Scale comes from the height only, over the bordered map: a height of 580 over 270 +
			// 20 units gives 2 per unit.
			mapPixelsPerUnit = mapRectTransform.sizeDelta.y / mapHeightWithBorder;

			mapUIPointerClickHandler.PointerDown += MapUIPointerClickHandlerOnPointerDown;

			// Random start point at least MapBorderSize units from each edge: x lies in [10,
			// mapWidth - 10].
			Point initialDeployWorldPosition = new Point(MapBorderSize + Random.value * (mapWidth - MapBorderSize * 2f),
				0, MapBorderSize + Random.value * (mapHeight - MapBorderSize * 2f));

			// If there is no controller or client, nothing is sent, but the marker is still shown
			// locally.
			GameController.Instance?.TatamiClient?.SendReliable(TatamiMessage.GetDeploymentPositionMessage(initialDeployWorldPosition));

			ShowDeployPosition(initialDeployWorldPosition);
		}

		/// <summary>
		/// Places a localised label at a world (x, z) point given as a Vector2, parented to the map
		/// image so that it moves with it.
		/// </summary>
		private void AddLocation(Vector2 position, string localeId)
		{
			MapLocationView mapLocationView = mapLocationGameObjectPrefab
				.InstantiateGameObjectWithComponent<MapLocationView>(nameof(MapLocationView), mapImage.transform, false);
			mapLocationView.Init(mapLocationView.gameObject.name, null, localeId);

			Point worldPosition = new Point(position.x, 0f, position.y);
			mapLocationView.RectTransform.anchoredPosition = WorldPositionToMapAnchoredPosition(worldPosition);
		}

		private void MapUIPointerClickHandlerOnPointerDown(PointerEventData pointerEventData, Vector2 localAnchoredPosition)
		{
			if (AppUser.Instance.TutorialComplete == false)
			{
				return;
			}
			if (deploymentEnable == false)
			{
				return;
			}
			
			PointerEventData clickPointerEventData = pointerEventData;
			clickPointerEventData.position = pointerEventData.position;
			var list = new System.Collections.Generic.List<RaycastResult>();
			EventSystem.current.RaycastAll(clickPointerEventData, list);

			// The handler supplies a position that is already local to the map rect, which is what
			// the inverse conversion expects.
			Point worldPosition = MapAnchoredPositionToWorldPosition(localAnchoredPosition);

			// Clicks in the border, outside [0, width] x [0, height], are dropped and nothing is
			// sent.
			if (worldPosition.X < 0f || worldPosition.X > mapWidth ||
			    worldPosition.Z < 0f || worldPosition.Z > mapHeight)
			{
				return;
			}

			// The server is told first, then the marker moves to the same point.
			GameController.Instance?.TatamiClient?.SendReliable(TatamiMessage.GetDeploymentPositionMessage(worldPosition));

			ShowDeployPosition(worldPosition);
		}

		public void HideDeployPosition()
		{
			if (AppUser.Instance.TutorialComplete == false)
			{
				return;
			}
			deployPositionRectTransform.gameObject.SetActive(false);
		}

		public void ShowDeployPosition(Point position)
		{
			if (AppUser.Instance.TutorialComplete == false)
			{
				return;
			}
			
			// Next, the nearest named location is found by straight-line distance, where each
			// location's Position.y is compared with world Z. On a tie, the earlier location in
			// the list wins.
			deployPositionRectTransform.anchoredPosition = WorldPositionToMapAnchoredPosition(position);

			float minDistance = float.MaxValue;
			Location closestLocation = null;

			for (int i = 0; i < locationData.Locations.Count; i++)
			{
				Location currentLocation = locationData.Locations[i];
				float xDiff = currentLocation.Position.x - position.X;
				float yDiff = currentLocation.Position.y - position.Z;
				float distance = Mathf.Sqrt((xDiff * xDiff) + (yDiff * yDiff));
				if (distance < minDistance)
				{
					minDistance = distance;
					closestLocation = currentLocation;
				}
			}

			if (closestLocation != null)
			{
				currentMapLocationView.SetLocationText(closestLocation.LocaleId);
				// Passes mapWidth so that the label can flip sides near the right edge.
				currentMapLocationView.UpdateLocationViewPosition(position, mapWidth);
			}
			else
			{
				// With no locations at all, the label is hidden.
				currentMapLocationView.gameObject.SetActive(false);
			}
		}

		private void HideCountdown()
		{
			countdownView.gameObject.SetActive(false);
		}

		public void ShowDeployCountdown(uint duration)
		{
			// Reinitialised on every call, so each call restarts the countdown with the new
			// duration.
			countdownView.Init(countdownView.gameObject.name, this, duration, string.Empty, false, false);
			countdownView.gameObject.SetActive(true);
		}

		/// <summary>
		/// Switches the header to "starting" and hides the spinner, which has been shown since
		/// Init.
		/// </summary>
		public void ShowGameStartCountdown(uint duration)
		{
			LocalisationManager.ApplyLocaleId(statusText, "map_deploy_header_starting");
			countdownView.Init(countdownView.gameObject.name, this, duration, string.Empty, false, false);
			countdownView.gameObject.SetActive(true);
			loadingSpinner.SetActive(false);
		}

		public void AddUserDeployInfoItem(string username, bool isUser)
		{
			UserDeployInfoView userDeployInfoView = listItemUserDeployInfoGameObject
				.InstantiateGameObjectWithComponent<UserDeployInfoView>(nameof(listItemUserDeployInfoGameObject),
					playerListContainer, false);
			// Moved to first sibling, so the most recently added player appears at the top of the
			// list.
			userDeployInfoView.transform.SetAsFirstSibling();
			userDeployInfoView.Init(nameof(UserDeployInfoView), this, username, isUser);
		}

		public void UpdateDeployedMercenaryCount(uint mercenaryCount, uint totalMercenaryCount)
		{
			// Applied as a literal, such as "3/10", and not localised.
			LocalisationManager.ApplyLiteral(deployUserLeftCountText, $"{mercenaryCount}/{totalMercenaryCount}");
		}

		public void EnableDeployment()
		{
			deploymentEnable = true;
		}

		public void DisableDeployment()
		{
			deploymentEnable = false;
		}

		/// <summary>
		/// Shifts by the border, centres on the bordered map, adds half a unit, and scales. With
		/// mapWidth 270 (bordered 290) and 2 per unit, X = 0 gives (0 + 0.5 + 10 - 145) * 2 = -269.
		/// </summary>
		private Vector2 WorldPositionToMapAnchoredPosition(Point worldPosition)
		{
			float positionX = (worldPosition.X + 0.5f + MapBorderSize - mapWidthWithBorder / 2f) * mapPixelsPerUnit;
			float positionY = (worldPosition.Z + 0.5f + MapBorderSize - mapHeightWithBorder / 2f) * mapPixelsPerUnit;
			return new Vector2(positionX, positionY);
		}

		/// <summary>
		/// Exact inverse of WorldPositionToMapAnchoredPosition: -269 / 2 + 145 - 0.5 - 10 = 0.
		/// </summary>
		private Point MapAnchoredPositionToWorldPosition(Vector2 anchoredPosition)
		{
			float x = anchoredPosition.x / mapPixelsPerUnit + mapWidthWithBorder / 2f - 0.5f - MapBorderSize;
			float z = anchoredPosition.y / mapPixelsPerUnit + mapHeightWithBorder / 2f - 0.5f - MapBorderSize;
			return new Point(x, 0f, z);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			deployPositionRectTransform.GetComponent<GumPanel>().SafeDestroyImmediate();

			// Removing a handler that was never added is a no-op in C#, so this holds even if
			// InitMap never reached its subscription.
			mapUIPointerClickHandler.PointerDown -= MapUIPointerClickHandlerOnPointerDown;
		}

		/// <summary>
		/// The index follows the option order in CloseButtonClick: 0 is cancel and does nothing,
		/// and 1 is accept, which exits the game.
		/// </summary>
		private static void ClosePopupViewOnOptionSelected(uint optionIndex)
		{
			if (optionIndex == 1)
			{
				GameController.Instance.Exit();
			}
		}

		[UsedImplicitly]
		public void CloseButtonClick()
		{
			// Clicks are ignored while the view is inactive.
			if (!Active)
			{
				return;
			}

			UIManager.ShowPopup
			(
				"exit_game_title".ToLocale(),
				"exit_game_body".ToLocale(),
				new[]
				{
					"option_cancel".ToLocale(),
					"option_accept".ToLocale()
				},
				null,
				ClosePopupViewOnOptionSelected
			);
			// The disabling overlay is hidden and then shown again on the foreground layer while
			// the exit popup is open.
			UIManager.HideDisableOverlay();
			UIManager.ShowDisableOverlay(UILayer.Foreground);
		}
	}
}
