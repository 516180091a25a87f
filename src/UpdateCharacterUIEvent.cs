using UnityEngine.Events;

/// <summary>
/// Raised with the human whose character UI needs refreshing.
/// </summary>
public class UpdateCharacterUIEvent : UnityEvent<HumanAI>
{
}
