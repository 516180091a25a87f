/*
 * Tints a water material each frame between night and day colors, following the day fraction that
 * DayTimeController reports. Start gives the renderer its own copy of the material, and Update
 * then writes the shallow, deep and foam colors to that copy.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class WaterColorManager : MonoBehaviour
{
    private Material waterMaterial;

    public DayTimeController dayTimeController;
    public Color shallowColorDay;
    public Color shallowColorNight;
    public Color deepColorDay;
    public Color deepColorNight;
    public Color foamColorDay;
    public Color foamColorNight;

    // Start is called before the first frame update
    void Start()
    {
        MeshRenderer thisRenderer = GetComponent<MeshRenderer>();
        // Update writes to this copy, not to the material it was made from.
        waterMaterial = Instantiate(thisRenderer.material);
        thisRenderer.material = waterMaterial;
    }

    // Update is called once per frame
    void Update()
    {
        float dayPercentage = DayTimeController.GetDayPercentage();
        // Exactly 0 takes the night colors and 0.999 or more takes the day colors. Anything else
        // blends them, so 0.25 gives colors a quarter of the way from night to day.
        if (dayPercentage == 0)
        {
            // These property names must match the properties of the shader this material uses.
            waterMaterial.SetColor("_DepthGradientShallow", shallowColorNight);
            waterMaterial.SetColor("_DepthGradientDeep", deepColorNight);
            waterMaterial.SetColor("_FoamColor", foamColorNight);

        }
        else if (dayPercentage >= 0.999f)
        {
            waterMaterial.SetColor("_DepthGradientShallow", shallowColorDay);
            waterMaterial.SetColor("_DepthGradientDeep", deepColorDay);
            waterMaterial.SetColor("_FoamColor", foamColorDay);
        }
        else
        {
            waterMaterial.SetColor("_DepthGradientShallow", Color.Lerp(shallowColorNight, shallowColorDay, dayPercentage));
            waterMaterial.SetColor("_DepthGradientDeep", Color.Lerp(deepColorNight, deepColorDay, dayPercentage));
            waterMaterial.SetColor("_FoamColor", Color.Lerp(foamColorNight, foamColorDay, dayPercentage));

        }
    }
}
