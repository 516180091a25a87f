/*
 * Shows the running version beside the latest known version, and opens the update link when the
 * button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class UpdatePanel : MonoBehaviour
{
	public Text playerVersionText;
	public Text currentVersionText;
	public Button getCurrentVersionButton;
	private UpdateInfo updateInfo;

	private void Start()
	{
		getCurrentVersionButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OpenCurrentVersionLink));
	}

	public void SetUpdateInfo(UpdateInfo updateInfo)
	{
		this.updateInfo = updateInfo;

		// Null leaves both texts unchanged, and clicking the button then plays an error sound
		// instead of opening a link.
		if (updateInfo == null)
		{
			return;
		}
		this.playerVersionText.text = Localization.GetText("yourVersion") + ": " + Application.version;
		this.currentVersionText.text = Localization.GetText("currentVersion") + ": " + updateInfo.currentVersion;
	}

	private void OpenCurrentVersionLink()
	{
		if (this.updateInfo == null)
		{
			UIAudioSource.PlayAudioClip(UISound.Error);
			return;
		}
		Application.OpenURL(this.updateInfo.updateURL);
	}
}
