/*
 * Routes a camera into a new 240x340 render texture with a 16-bit depth buffer and shows it on
 * this RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class CamToRawImage : MonoBehaviour {

	public Camera cam;
	private RenderTexture renderTexture;

	void Start() {
		renderTexture = new RenderTexture(240, 340, 16);
		cam.targetTexture = renderTexture;
		GetComponent<RawImage>().texture = renderTexture;
	}

	void Update() {}
}
