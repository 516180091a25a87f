using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(NavMeshObstacle))]
[RequireComponent(typeof(AudioSource))]
public class HumanMonoBehaviour : MonoBehaviour, InteractableHolder
{
    /// <summary>
    /// Holds the AI object that persists across scene changes; Init must run before Start or Start
    /// throws.
    /// </summary>
    public HumanAI human { get; private set; } // This AI object is the same "class instance" across scene changes

    public void Init(HumanAI human)
    {
        this.human = human;
    }

    private void Start()
    {
        human.Start();
    }

    public Interactable GetInteractable()
    {
        return human.GetInteractable();
    }
}
