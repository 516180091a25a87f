/*
 * Event that passes a HumanAI to its listeners.
 */
using UnityEngine.Events;

public class EnemyKnockedOutEvent : UnityEvent<HumanAI>
{
}
