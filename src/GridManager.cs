/*
 * Shows the build grid and fades it in and out, and toggles an extra half-unit grid by key. Start
 * gives this object its own copies of both materials. Each frame Update decides whether the grid
 * should show, moves a shared alpha toward or away from 0.5, and writes it to both materials.
 */
using UnityEngine;

public class GridManager : MonoBehaviour
{
  public bool useHalfGrid { get; private set; }

  public GameObject grid;
  public GameObject halfGrid;
  public Material gridMaterial;
  public Material dottedGridMaterial;

  public FurnitureBuildComponent furnitureBuildComponent;

  private bool previousShouldShowGrid;

  float alpha;

  private void Start()
  {
    // Instantiating copies the materials, so setting _Alpha does not change the shared material
    // assets.
    gridMaterial = Instantiate(gridMaterial);
    dottedGridMaterial = Instantiate(dottedGridMaterial);

    grid.GetComponent<MeshRenderer>().material = gridMaterial;
    halfGrid.GetComponent<MeshRenderer>().material = dottedGridMaterial;
  }

  void Update()
  {
    if (CustomInput.GetButtonDown(Keybinding.HalfGridBuilding))
    {
      useHalfGrid = !useHalfGrid;
    }

    // The grid shows in build or move mode, but only while the camera is below height 20.
    bool shouldShowGrid = (GameState.Instance.gameMode == GameMode.Build || furnitureBuildComponent.buildMode == FurnitureBuildMode.Move) && Camera.main.transform.position.y < 20;

    // It also shows once the pointer has been over movable furniture for more than 0.15 seconds
    // since the last click.
    shouldShowGrid = shouldShowGrid || (Time.unscaledTime - furnitureBuildComponent.mouseOverClickTime > 0.15 && furnitureBuildComponent.mouseOverFurniture != null && furnitureBuildComponent.mouseOverFurniture.GetDescription().movable);

    // In FurnitureStatus mode a grid that was shown last frame stays shown.
    if (!shouldShowGrid && previousShouldShowGrid && GameState.Instance.gameMode == GameMode.FurnitureStatus)
    {
      shouldShowGrid = true;
    }
    previousShouldShowGrid = shouldShowGrid;

    float previousAlpha = alpha;
    if (shouldShowGrid)
    {
      // Unscaled time keeps the fade running when the time scale changes; at 3 per second a fade
      // from 0 to the 0.5 cap takes about 0.17 seconds.
      alpha += Time.unscaledDeltaTime * 3;
    }
    else
    {
      alpha -= Time.unscaledDeltaTime * 3;
    }

    alpha = Mathf.Clamp(alpha, 0, 0.5f);

    grid.SetActive(alpha > 0);
    halfGrid.SetActive(alpha > 0 && useHalfGrid);

    // Skips the material update when the alpha did not change this frame.
    if (alpha != previousAlpha)
    {
      gridMaterial.SetFloat("_Alpha", alpha);
      dottedGridMaterial.SetFloat("_Alpha", alpha);
    }
  }
}
