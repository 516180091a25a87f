/*
 * Waits about one second of real time, then starts a single asynchronous load of the scene named
 * "scene" and reports that to ExceptionReporter.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
	private float remainingCountdown = 1f;

	private bool isLoading;

	private AsyncOperation loadingOperation;

	private void Update()
	{
		if (this.isLoading)
		{
			return;
		}
		// Frames longer than half a second don't count down, so one long stall can't end the wait.
		if (Time.unscaledDeltaTime > 0.5f)
		{
			return;
		}
		this.remainingCountdown -= Time.unscaledDeltaTime;
		if (this.remainingCountdown < 0f && !this.isLoading)
		{
			this.loadingOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("scene");
			ExceptionReporter.StartedLoadingWorld();
			this.isLoading = true;
		}
	}
}
