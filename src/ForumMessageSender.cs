/*
 * Shows the support-development message repeatedly in the free edition once total play time passes
 * a threshold.
 */
using UnityEngine;

[RequireComponent(typeof(TimeManager))]
public class ForumMessageSender : MonoBehaviour {
    private const float sendForumMessageTime = 2 * 3600; // 2 ingame hours
    private const float supportDevelopmentMessageTime = 2 * 3600 + 1800 + 1860;
    private const float supportDevelopmentMessageInterval = 3600;
    /// <summary>
    /// Starting at -1800 lets the first message appear once Time.unscaledTime passes 1800 (-1800 +
    /// 3600); each later one waits another 3600 unscaled seconds.
    /// </summary>
    private float lastSupportDevelopmentMessageTime = -30 * 60;

    void Update() {
        if (GlobalConsts.IsFreeEdition() && TimeManager.totalPlayTime > supportDevelopmentMessageTime && Time.unscaledTime > lastSupportDevelopmentMessageTime + supportDevelopmentMessageInterval) {
            lastSupportDevelopmentMessageTime = Time.unscaledTime;
            MessagePanel.ShowMessage(GameMessageType.SupportDevelopment);
        }
    }
}
