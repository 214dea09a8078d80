/*
 * Moves a helicopter model toward network-supplied targets and lets a player pick a deployment
 * point with a mouse click. Init snaps to the first target, reads smoothing settings from config
 * and, for players only, shows a deploy countdown. After that, ExternalUpdate only replaces the
 * targets, and Update eases toward them each frame. The first left click sends the helicopter's
 * current ground position reliably and removes the countdown. For other user modes the sent flag
 * starts true, so no message is sent.
 */
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Math;
using Pellabex.Senso.Math;
using UnityEngine;
using MathUtils = Pellabex.Parzival.Math.MathUtils;

namespace Pellabex.Outpost.Game.View
{
  public class HelicopterView : MonoBehaviour
  {
    [SerializeField]
    private Transform bladeTransform;

    private float targetAngle;
    private Vector3 targetPosition;

    private float positionInterpolationFactor = 1;
    private float rotationInterpolationFactor = 1;
    private float entityViewPositionIFT;

    private GameCountdownView gameCountdownView;
    private bool deploymentMessagePositionSent;

    public void Init(float angle, Point position, float duration)
    {
      targetAngle = angle;
      targetPosition = position.ToVector3();

      transform.position = targetPosition;
      Vector3 t = transform.eulerAngles;
      t.y = targetAngle;
      transform.eulerAngles = t;

      positionInterpolationFactor = ConfigManager.Config.EntityViewPositionIF;
      rotationInterpolationFactor = ConfigManager.Config.EntityViewRotationIF;
      entityViewPositionIFT = ConfigManager.Config.EntityViewPositionIFT;

      if (GameController.Instance.GameUserMode == Senso.Model.GameUserMode.Player)
      {
        gameCountdownView = GameUIView.Instance.ShowCountdown((uint)duration, "game_deploy_countdown", true);
      }
      else
      {
        // Non-players never send a deployment position, because Update checks this flag before
        // reading the mouse.
        deploymentMessagePositionSent = true;
      }
    }

    public void ExternalUpdate(float angle, Point position)
    {
      targetAngle = angle;
      targetPosition = position.ToVector3();
    }

    private void SendDeploymentPosition()
    {
      deploymentMessagePositionSent = true;

      Vector3 deploymentPos = transform.position;
      // Zeroing y projects the position onto the ground plane before it is converted to a Point.
      deploymentPos.y = 0;
      GameController.Instance.TatamiClient?.SendReliable(
        TatamiMessage.GetDeploymentPositionMessage(deploymentPos.ToPoint()));
    }
    
    private void Update()
    {
      bladeTransform.Rotate(0, 100, 0);

      // Within the EntityViewPositionIFT distance the position is smoothed, while farther away it
      // jumps straight to the target, so large corrections are not eased.
      transform.position = (targetPosition - transform.position).magnitude < entityViewPositionIFT
        ? MathUtils.Lerp(transform.position, targetPosition, positionInterpolationFactor, Time.deltaTime)
        : targetPosition;

      Vector3 eulRot = transform.eulerAngles;
      eulRot.y = MathUtils.LerpAngle(eulRot.y, targetAngle, rotationInterpolationFactor, Time.deltaTime);
      transform.eulerAngles = eulRot;

      if (!deploymentMessagePositionSent && (UnityEngine.Input.GetMouseButtonDown(0)))
      {
        SendDeploymentPosition();
        if (gameCountdownView != null)
        {
          Destroy(gameCountdownView.gameObject);
          gameCountdownView = null;
        }
      }
    }

    private void OnDestroy()
    {
      if (gameCountdownView != null)
      {
        Destroy(gameCountdownView.gameObject);
        gameCountdownView = null;
      }
    }
  }
}
