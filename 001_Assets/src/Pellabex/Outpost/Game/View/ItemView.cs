/*
 * Displays a pooled item entity with an inner model, a ground highlight and an optional
 * interaction shader effect. ShowInteraction enables the shader animator and swaps in the
 * interaction material. HideInteraction disables the animator and restores the material saved
 * beforehand.
 */
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;
using UnityEngine;
using Entity = Pellabex.Senso.Model.Entity;

namespace Pellabex.Outpost.Game.View
{
  public class ItemView : EntityView
  {
    [SerializeField]
    private GameObject innerAssetGameObject;
    [SerializeField]
    private Transform highlight;
    [SerializeField]
    private Material interactionMaterial;
    [SerializeField]
    private VfxShaderAnimator shaderAnimator;
    [SerializeField]
    private Renderer interactionRenderer;

    private Material oldMaterial;

    public override void Init(Entity entity, PoolManager poolManager)
    {
      base.Init(entity, poolManager);

      // The shader effect stays off until ShowInteraction is called.
      if (shaderAnimator != null) shaderAnimator.enabled = false;
    }

    private void Start()
    {
      Reset();
    }

    protected override void Update()
    {
      base.Update();

      if (highlight == null) return;

      Vector3 highlightPosition = highlight.position;
      // The highlight is pinned just above y zero each frame, which keeps it on the ground plane
      // whatever its parent does.
      highlightPosition.y = 0.0001f;
      highlight.position = highlightPosition;
    }

    public override void Show()
    {
      base.Show();
      innerAssetGameObject.SetActive(true);
    }

    public override void Hide()
    {
      base.Hide();
      innerAssetGameObject.SetActive(false);
    }

    public void ShowInteraction()
    {
      if (shaderAnimator == null) return;

      shaderAnimator.enabled = true;

      if (interactionRenderer != null)
      {
        // The prior shared material is saved first so HideInteraction can put it back, and both
        // steps run only when shaderAnimator is set.
        oldMaterial = interactionRenderer.sharedMaterial;
        interactionRenderer.material = interactionMaterial;
      }
    }

    public void HideInteraction()
    {
      if (shaderAnimator == null) return;

      shaderAnimator.enabled = false;

      if (interactionRenderer != null)
      {
        interactionRenderer.sharedMaterial = oldMaterial;
      }
    }
  }
}
