using System;

/// <summary>
/// Restricts interaction to only be available after a certain amount of time has passed
/// </summary>
[System.Serializable]
public class InteractionRestrictionTiming : InteractionRestriction
{
    /// <summary>
    /// Compared with Time.time, so it is in seconds since the game started.
    /// </summary>
    private float allowedTime; // The point in time after which the restriction becomes unavailable

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="allowedTime">The point in time after which the restriction becomes unavailable</param>
    public InteractionRestrictionTiming(float allowedTime)
    {
        this.allowedTime = allowedTime;
    }

    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // Positive while waiting; zero or negative once the moment has been reached.
        float timeUntilAllowed = allowedTime - UnityEngine.Time.time;

        // The text is built even when allowed; for example 12.6 seconds left shows as 13.
        reason = Localization.GetText("nextTryIn") + " " + timeUntilAllowed.ToString("0") + " " + Localization.GetText("seconds");

        // Exactly at allowedTime the difference is 0, so the interaction is already allowed.
        return timeUntilAllowed > 0;
    }
}
