/*
 * Unless tests are running, a coroutine fetches update info and then a custom message from two web
 * endpoints, one after the other. It parses each JSON reply and passes it to the left main menu
 * panel. If the message names an image, the image is downloaded before the message is handed over.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class OnlineInfoDownloader : MonoBehaviour
{
	public MainMenuLeftPanel leftPanel;

	private IEnumerator DownloadOnlineInfos()
	{
		string updateURL = "https://updates.example/scripts/updateInfo.php";
		UnityWebRequest webRequest = UnityWebRequest.Get(updateURL);
		yield return webRequest.SendWebRequest();

		// A failed request only skips this step, and the message request below still runs.
		if (webRequest.responseCode < 400 && !webRequest.isNetworkError && !webRequest.isHttpError)
		{
			UpdateInfo updateInfo = JsonConvert.DeserializeObject<UpdateInfo>(webRequest.downloadHandler.text);
			leftPanel.SetUpdateInfo(updateInfo);
		}

		string messageURL = "https://updates.example/scripts/customMessageInfo.php";
		webRequest = UnityWebRequest.Get(messageURL);
		yield return webRequest.SendWebRequest();

		if (webRequest.responseCode < 400 && !webRequest.isNetworkError && !webRequest.isHttpError)
		{
			CustomMessageInfo customMessageInfo = JsonConvert.DeserializeObject<CustomMessageInfo>(webRequest.downloadHandler.text);
			// The message is still passed on if its image download fails, just without a
			// downloaded texture.
			if (customMessageInfo.imageURL != null)
			{
				UnityWebRequest imageRequest = UnityWebRequestTexture.GetTexture(customMessageInfo.imageURL);
				yield return imageRequest.SendWebRequest();

				if (imageRequest.responseCode < 400 && !imageRequest.isNetworkError && !webRequest.isHttpError)
				{
					customMessageInfo.imageTexture = DownloadHandlerTexture.GetContent(imageRequest);
				}
			}
			leftPanel.SetCustomMessageInfo(customMessageInfo);
		}
	}

	void Start()
	{
		if (!TestManager.DoesRunTests())
		{
			StartCoroutine(DownloadOnlineInfos());
		}
	}
}
