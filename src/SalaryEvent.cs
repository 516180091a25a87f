/*
 * Event that passes an int to its listeners.
 */
using UnityEngine.Events;

public class SalaryEvent : UnityEvent<int>
{
}
