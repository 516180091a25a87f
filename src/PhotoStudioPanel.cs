/*
 * Wires a button that saves a texture under the name typed into the input field.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhotoStudioPanel : MonoBehaviour
{
	public InputField nameInput;
	public Button shootPhotoButton;
	public TextureSaver textureSaver;

	private void Start()
	{
		shootPhotoButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.ShootPhoto));
	}

	private void ShootPhoto()
	{
		textureSaver.SaveTexture(this.nameInput.text);
	}
}
