/*
 * Holds a human's AI together with the render texture, camera and icon object used for it, all set
 * in the constructor.
 */
using UnityEngine;

// Just a Wrapper
class HumanStuff {
    public HumanAI humanAI;
    public RenderTexture renderTexture;
    public Camera cam;
    public GameObject iconHuman;

    public HumanStuff(HumanAI humanAI, RenderTexture renderTexture, Camera cam, GameObject iconHuman) {
        this.humanAI = humanAI;
        this.renderTexture = renderTexture;
        this.cam = cam;
        this.iconHuman = iconHuman;
    }
}
