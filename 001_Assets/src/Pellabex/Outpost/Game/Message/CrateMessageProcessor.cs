/*
 * Turns crate and drop-alert network messages into changes to the game model, the game view and
 * the UI. Each processor reads its fields from the BinaryReader in a fixed order and then looks up
 * or creates the crate before touching views. Crates arriving are built from config and spawned.
 * Crates leaving update either the drop-alert compass or the tutorial progress before being
 * destroyed. The static targetCount persists across every call and drives the tutorial events and
 * the survive notification.
 */
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Event;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Utils;
using System.IO;

namespace Pellabex.Outpost.Game.Message
{
	public static class CrateMessageProcessor
    {
        /// <summary>
        /// Event name dispatched each time a tutorial crate leaves, with the running targetCount as
        /// its payload.
        /// </summary>
        public const string EventTutorialTargetNext = "TutorialSplashPanelView.TutorialTargetNext";
        private const int TotalTargetCount = 3;
        private const int CrateTypeEnergy = 15;
        private const int CrateTypeTutorial1 = 16;
        private const int CrateTypeTutorial2 = 17;
        private const int CrateTypeTutorial3 = 18;
        /// <summary>
        /// Requester value that means no requester; a compass is hidden only for other values.
        /// </summary>
        private const int NoRequesterId = -1;
        private const float CrateSpawnAnimationDuration = 0.4f;
        private const float CrateSpawnDelay = 1f;
        /// <summary>
        /// Count of tutorial crates removed so far, shared by all calls; the survive notification
        /// fires only when it equals TotalTargetCount exactly.
        /// </summary>
        private static int targetCount;

        public static void ProcessCrateInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
            // Header fields are read as id, down force, then config crate id; the entity info that
            // follows must be read only after them.
            int id = binaryReader.ReadInt32();
            float explodeDownForce = binaryReader.ReadSingle();
            string crateId = binaryReader.ReadString();
            Senso.Model.Config.CMCrate cmCrate = game.ConfigModel.GetCrateById(crateId);
            // The float down force is truncated to an int here, so 2.9 becomes 2.
            Crate crate = new Crate(id, game, cmCrate, (int)explodeDownForce, 0);

            // The remaining entity info is read into the crate before it is spawned, so the
            // spawned entity already carries that state.
            gameController.ProcessEntityInfo(binaryReader, crate);
            game.Shared_SpawnEntity(crate, CrateSpawnAnimationDuration, CrateSpawnDelay, true);
        }

        public static void ProcessCrateOutMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int entityId = binaryReader.ReadInt32();
            int requesterId = binaryReader.ReadInt32();

            Crate crate = game.GetCrate(entityId);
            // An unknown crate is still destroyed by id, so the entity is removed even when no
            // crate model exists.
            if (crate == null)
            {
                game.Shared_DestroyEntity(entityId);
                return;
            }
            int crateType = crate.CmCrate.Type;
            if (crateType == CrateTypeEnergy)
            {
                if (requesterId != NoRequesterId)
                    gameUIView.HideDropAlertCompass(requesterId);
            }
            else if (crateType == CrateTypeTutorial1 || crateType == CrateTypeTutorial2 || crateType == CrateTypeTutorial3)
            {
                // Three tutorial crates removed give counts 1, 2, 3, each dispatched, and the
                // third also shows the survive notification.
                targetCount++;
                EventManager.Dispatch(null, EventTutorialTargetNext, targetCount, null);
                if (targetCount == TotalTargetCount)
                    gameUIView.ShowSurviveNotification();
            }

            game.Shared_DestroyEntity(entityId);
        }

        public static void ProcessCrateEnergyUpdateMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int entityId = binaryReader.ReadInt32();
            float energy = binaryReader.ReadSingle();

            Crate crate = game.GetCrate(entityId);
            if (crate == null)
                return;

            // An unchanged energy value returns early so no view is refreshed.
            if (UnityEngine.Mathf.Approximately(crate.Energy, energy))
                return;

            crate.Energy = energy;

            // A crate is drawn either as a CrateView or as a TutorialTargetItemView; the second is
            // tried only when the first is missing.
            CrateView crateView = gameView.GetEntityView<CrateView>(crate);
            if (crateView != null) 
                crateView.UpdateEnergy(energy);
            else
            {
                TutorialTargetItemView targetItemView = gameView.GetEntityView<TutorialTargetItemView>(crate);
                if (targetItemView != null) 
                    targetItemView.UpdateEnergy(energy);
            }
        }

		public static void ProcessDropAlertInMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			int id = binaryReader.ReadInt32();
            Point location = binaryReader.ReadPoint();
            int originalDownForce = binaryReader.ReadInt32();
            float distance = binaryReader.ReadSingle();

            UnityEngine.Vector2 newDropAlertPosition = new UnityEngine.Vector2(location.X, location.Z);
            // Only the alert closest to the camera focus is kept; with focus at (0,0), a current
            // alert at (3,4) gives 25 and a new one at (6,8) gives 100, so the new one is ignored.
            if (gameController.HasDropAlert)
            {
                //Pre check the distance from current Focus to show the closest one.
                UnityEngine.Vector2 CurFocusPos = new UnityEngine.Vector2(GameCamera.Instance.TargetPosition.x, GameCamera.Instance.TargetPosition.z);
                float oldSqrMag = (gameController.DropAlertPosition - CurFocusPos).sqrMagnitude;
                float newSqrMag = (newDropAlertPosition - CurFocusPos).sqrMagnitude;
                // Equal distances fall through, so the newer alert replaces the older one.
                if (newSqrMag > oldSqrMag)
                    return;
            }

            gameController.SetDropAlert(id, newDropAlertPosition);

            gameUIView.ShowDropAlertCompass(distance, newDropAlertPosition, originalDownForce);
        }

        public static void ProcessDropAlertOutMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int alertEntityId = binaryReader.ReadInt32();
            int requesterId = binaryReader.ReadInt32();

            // Only hide the compass if the drop alert is the entity we're receiving the out drop for
            if (gameController.HasDropAlert)
            {
                // A removal for any other alert id leaves the current compass alone.
                if (gameController.DropAlertEntityId == alertEntityId)
                {
                    gameController.ClearDropAlert();
                }
            }
        }

        public static void ProcessCrateUpdateMessage(BinaryReader binaryReader, GameController gameController, Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
        {
            int entityId = binaryReader.ReadInt32();

            Crate crate = game.GetCrate(entityId);

            // The crate from the lookup is passed with the extra flag set, so this updates an
            // existing crate rather than building one.
            gameController.ProcessEntityInfo(binaryReader, crate, true);
        }
    }
}
