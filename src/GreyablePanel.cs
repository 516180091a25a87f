/*
 * Switches a set of images between their normal look and a greyscale material. While greyed, each
 * image's alpha drops to its matching factor and a lock object is shown. Init runs once and forces
 * the ungreyed state. SetGreyedOut calls Init first, so it also works before Awake has run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GreyablePanel : MonoBehaviour
{
    /// <summary>
    /// Starts as true so that Init's first SetGreyedOut(false) call is not skipped by the
    /// unchanged-state check.
    /// </summary>
    private bool isGreyed = true;
    public Image[] imagesToGreyOut;
    public Material[] defaultImageMaterials;
    public float[] alphaFactor;
    public GameObject lockObject;
    public Material greyscaleMaterial;
    private bool initialized = false;

    void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (initialized)
        {
            return;
        }
        defaultImageMaterials = imagesToGreyOut.Select(x => x.material).ToArray();
        initialized = true;
        SetGreyedOut(false);
    }

    public void SetGreyedOut(bool greyedOut)
    {
        Init();
        foreach (Image img in imagesToGreyOut)
        {
            img.DisableSpriteOptimizations();
        }
        if (greyedOut == isGreyed) return;
        isGreyed = greyedOut;
        for (int i = 0; i < imagesToGreyOut.Length; i++)
        {
            if (greyedOut)
            {
                imagesToGreyOut[i].material = greyscaleMaterial;
            }
            else
            {
                imagesToGreyOut[i].material = null;
            }
            Color col = imagesToGreyOut[i].color;
            // alphaFactor needs at least as many entries as imagesToGreyOut.
            col.a = greyedOut ? alphaFactor[i] : 1f;
            imagesToGreyOut[i].color = col;
        }

        if(lockObject != null)
        {
            lockObject.SetActive(greyedOut);
        }
    }
}
