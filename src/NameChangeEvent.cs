/*
 * Event that passes a HumanAI to its listeners.
 */
using UnityEngine.Events;

public class NameChangeEvent : UnityEvent<HumanAI>
{
}
