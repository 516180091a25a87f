using UnityEngine;

public class TestSceneManager : MonoBehaviour {

    // Use this for initialization
    void Start () {
        // Restores normal game speed in case an earlier scene left time paused or scaled.
        Time.timeScale = 1.0f;
    }
}
