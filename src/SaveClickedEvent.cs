/*
 * A Unity event that carries the clicked save's name to its listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SaveClickedEvent : UnityEvent<string>
{
}
