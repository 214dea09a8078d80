/*
 * Runs one matchmaking attempt, from an HTTP lookup of a game server to a finished game
 * configuration. Init requests the server address; a valid answer leads to subscribing to the
 * client and connecting. A connection triggers authentication, and successful authentication
 * triggers the matchmaking request. The server then sends LevelInfo, which starts a map download
 * and answers Ready once the map is loaded, and GameInfo, which completes the attempt. Failures
 * and cancels end in ProcessError. Both outcomes remove the client handlers and are announced
 * twice, through EventManager and through the C# event.
 */
using System.IO;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using Pellabex.Senso.Utils;
using UnityEngine;

namespace Pellabex.Outpost.Game
{
    public class MatchmakingManager
    {
        public delegate void MatchmakingErrorEventHandler(MatchmakingManager source, MatchmakingErrorType errorType);

        public delegate void MatchmakingCompleteEventHandler(MatchmakingManager source, MatchmakingGameConfig matchmakingGameConfig);

        public event MatchmakingErrorEventHandler MatchmakingError;

        public event MatchmakingCompleteEventHandler MatchmakingComplete;

        /// <summary>
        /// Names dispatched through EventManager alongside the C# events; the error dispatch also
        /// carries the MatchmakingErrorType.
        /// </summary>
        public const string EventMatchmakingStarted = "MatchmakingManager.MatchmakingStarted";
        public const string EventMatchmakingComplete = "MatchmakingManager.MatchmakingComplete";
        public const string EventMatchmakingError = "MatchmakingManager.MatchmakingError";

        private GameMode gameMode;
        private GameUserMode gameUserMode;
        private TatamiClient tatamiClient;
        private AppUser appUser;

        /// <summary>
        /// These fields are filled by separate server messages and read together by
        /// ProcessComplete.
        /// </summary>
        private string gameMapName;

        private CMArena cMArena;
        private Map gameMap;

        private int teamCount;
        private int mercenaryCount;

        private int userMercenaryId;

        public void Init(GameMode gameMode, GameUserMode gameUserMode)
        {
            this.gameMode = gameMode;
            this.gameUserMode = gameUserMode;

            // The TatamiClient is shared through GameController, so handlers added here are
            // removed again by RemoveEventHandlers on both completion and error.
            tatamiClient = GameController.Instance.TatamiClient;
            appUser = AppUser.Instance;

            WebServiceManager.Shared.Request("game/server", OnGameServerComplete, OnGameServerError);

            EventManager.Dispatch(this, EventMatchmakingStarted);
        }

        private void OnGameServerComplete(BestHTTP.HTTPRequest request, object data, string stringData, object extraData)
        {
            // A response of any other type, or none, is treated as a network error.
            GameServerResponse gameServerResponse = data as GameServerResponse;

            if (gameServerResponse != null)
            {
                // Handlers are attached before Connect so no state, error or connection callback
                // is missed.
                tatamiClient.StateChanged += TatamiClientOnStateChanged;
                tatamiClient.Error += TatamiClientOnError;
                tatamiClient.Connected += TatamiClientOnConnected;
                tatamiClient.Disconnected += TatamiClientOnDisconnected;
                tatamiClient.MessageReceived += TatamiClientOnMessageReceived;
                tatamiClient.AuthenticationResult += TatamiClientOnAuthenticationResult;

                tatamiClient.Connect(gameServerResponse.HostIPV4, (int) gameServerResponse.TcpPort, (int) gameServerResponse.UdpPort);
            }
            else
            {
                Debug.LogError("[MatchmakingManager.OnGameServerComplete] null gameServerResponse");
                ProcessError(MatchmakingErrorType.Network);
            }
        }

        private void OnGameServerError(BestHTTP.HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            LogError("[MatchmakingManager.OnGameServerComplete] error " + error);
            ProcessError(MatchmakingErrorType.Network);
        }

        private void TatamiClientOnStateChanged(TatamiClient tatamiClient, TatamiClientState state)
        {
            Log("[MatchmakingController.TatamiClientOnStateChanged] state " + state);
        }

        private void TatamiClientOnError(TatamiClient tatamiClient, string error)
        {
            LogError("[MatchmakingController.TatamiClientOnError] error " + error);
            ProcessError(MatchmakingErrorType.Network);
        }

        private void TatamiClientOnConnected(TatamiClient tatamiClient)
        {
            Log("[MatchmakingController.TatamiClientOnConnected] UDP supported " + tatamiClient.IsUdpSupported);

            // The user id is cast to int for the auth request.
            tatamiClient.SendAuthRequest((int) appUser.Id, appUser.Token);
        }

        private void TatamiClientOnDisconnected(TatamiClient tatamiClient, bool forced)
        {
            Log("[MatchmakingController.TatamiClientOnDisconnected] forced " + forced);
            // Any disconnect before completion, forced or not, counts as a network error; after
            // completion or an earlier error this handler is no longer attached.
            ProcessError(MatchmakingErrorType.Network);
        }

        private void TatamiClientOnMessageReceived(TatamiClient tatamiClient, ushort type, BinaryReader binaryReader)
        {
            // First logs every message except the high-frequency types listed, then handles the
            // three types matchmaking needs; all others are ignored.
            switch ((ServerMessageCode) type)
            {
                case ServerMessageCode.Ping:
                case ServerMessageCode.Pong:
                case ServerMessageCode.MercenaryUpdate:
                case ServerMessageCode.ProjectileUpdate:
                case ServerMessageCode.ItemUpdate:
                case ServerMessageCode.WeaponUpdate:
                case ServerMessageCode.Shrink:
                case ServerMessageCode.CrateEnergyUpdate:
                case ServerMessageCode.CrateUpdate:

                    break;

                default:

                    Log("[GameController.TatamiClientOnMessageReceived] message type " + (ServerMessageCode) type);

                    break;
            }

            switch ((ServerMessageCode) type)
            {
                case ServerMessageCode.Cancel:
                    ProcessError(MatchmakingErrorType.Cancel);
                    break;

                case ServerMessageCode.LevelInfo:
                    ProcessLevelInfoMessage(binaryReader);
                    break;

                case ServerMessageCode.GameInfo:
                    ProcessGameInfoMessage(binaryReader);
                    break;
            }
        }

        private void TatamiClientOnAuthenticationResult(TatamiClient tatamiClient, bool authenticated)
        {
            Log("[MatchmakingController.TatamiClientOnAuthenticated] authenticated " + authenticated);

            if (!authenticated)
            {
                ProcessError(MatchmakingErrorType.Authentication);
            }
            else
            {
                SendMatchmakingRequest(gameUserMode);
            }
        }

        private void SendMatchmakingRequest(GameUserMode gameUserMode)
        {
            // Non-player modes send no mercenary class id.
            string mercenaryId = gameUserMode == GameUserMode.Player ? AppUser.Instance.SelectedMercenary.ClassId : null;

            tatamiClient.SendReliable(TatamiMessage.GetMatchmakingRequestMessage(gameMode, gameUserMode, mercenaryId));
        }

        private void RemoveEventHandlers()
        {
            tatamiClient.StateChanged -= TatamiClientOnStateChanged;
            tatamiClient.Error -= TatamiClientOnError;
            tatamiClient.Connected -= TatamiClientOnConnected;
            tatamiClient.Disconnected -= TatamiClientOnDisconnected;
            tatamiClient.MessageReceived -= TatamiClientOnMessageReceived;
            tatamiClient.AuthenticationResult -= TatamiClientOnAuthenticationResult;
        }

        private void ProcessError(MatchmakingErrorType errorType)
        {
            // Handlers go first, so client callbacks raised after this can no longer reach this
            // manager.
            RemoveEventHandlers();

            EventManager.Dispatch(this, EventMatchmakingError, errorType);

            if (MatchmakingError != null)
                MatchmakingError(this, errorType);
        }

        private void HackMapSpawnAreaTeamIndices(Map map)
        {
            // With several spawn areas, each gets its array position as team index, e.g. three
            // areas become teams 0, 1 and 2; a single area keeps the index stored in the map.
            if (map.SpawnAreas.Length > 1)
            {
                for (int i = 0; i < map.SpawnAreas.Length; i++)
                {
                    map.SpawnAreas[i].TeamIndex = (byte) i;
                }
            }
        }

        private void ProcessLevelInfoMessage(BinaryReader binaryReader)
        {
            // The read order must match the server's message: arena id string first, then map name
            // string.
            string arenaId = binaryReader.ReadString();
            cMArena = ConfigManager.ConfigModel.GetArenaById(arenaId);

            gameMapName = binaryReader.ReadString();

            // The map file is fetched from the configured static base URI under maps/ with the
            // received name.
            UnityObjectUtils.LoadWithBestHTTP($"{ConfigManager.Config.StaticBaseUri}/maps/{gameMapName}", GameMapLoaded);
        }

        private void GameMapLoaded(bool success, object data)
        {
            if (!success)
            {
                ProcessError(MatchmakingErrorType.Network);
                return;
            }

            byte[] bytes = data as byte[];
            gameMap = MapReader.Deserialize(bytes);
            HackMapSpawnAreaTeamIndices(gameMap);
            // Ready is sent only after the map has been deserialized and its spawn areas adjusted.
            tatamiClient.SendReliable(CachedMessageKey.Ready);
        }

        private void ProcessGameInfoMessage(BinaryReader binaryReader)
        {
            // Reads a byte team count, a byte mercenary count and a 32-bit user mercenary id, in
            // that order, then completes at once.
            teamCount = binaryReader.ReadByte();
            mercenaryCount = binaryReader.ReadByte();
            userMercenaryId = binaryReader.ReadInt32();

            ProcessComplete();
        }

        private void ProcessComplete()
        {
            // Takes whatever the fields hold now, so gameMap and cMArena are only set if LevelInfo
            // and its map download finished before GameInfo arrived.
            MatchmakingGameConfig matchmakingGameConfig = new MatchmakingGameConfig(cMArena, gameMap, teamCount, mercenaryCount, userMercenaryId, gameMapName);

            // Handlers are removed before the completion events fire, so this manager receives no
            // further client callbacks.
            RemoveEventHandlers();

            EventManager.Dispatch(this, EventMatchmakingComplete);

            if (MatchmakingComplete != null)
                MatchmakingComplete(this, matchmakingGameConfig);
        }

        public static void Log(object message)
        {
        }

        public static void LogWarning(object message)
        {
        }

        public static void LogError(object message)
        {
        }
    }
}
