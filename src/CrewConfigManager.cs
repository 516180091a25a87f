/*
 * Sets up two preview colonists at startup. Each gets a freshly randomized HumanConfiguration in
 * the static configurations array and a spawned character model that shows that configuration's
 * appearance. RandomizeColonist rerolls one slot and reapplies its appearance to the matching
 * model, so its index must be 0 or 1.
 */
using UnityEngine;

using Newtonsoft.Json;
using Application = UnityEngine.Application;

public class CrewConfigManager : MonoBehaviour 
{
    public static HumanConfiguration[] configurations { get; private set; }
    public RuntimeAnimatorController animatorController;

    private GameObject[] avatars;  
    private void Awake()
	{
        configurations = new HumanConfiguration[2];     
        avatars = new GameObject[2];
        for(int i = 0; i < avatars.Length; i++)
        {
            configurations[i] = new HumanConfiguration();

            avatars[i] = Instantiate(Resources.Load<GameObject>("Characters/Wilhelm/Wilhelm"), 
                new Vector3(5 * i, 0, 0), Quaternion.Euler(0, 165, 0));
            avatars[i].GetComponent<Animator>().runtimeAnimatorController = animatorController;

            // Passing true includes inactive children, so every transform of the model is moved to
            // layer 8.
            foreach (var t in avatars[i].GetComponentsInChildren<Transform>(true))
            { 
                t.gameObject.layer = 8; 
            }
            configurations[i].appearance.Apply(avatars[i]);
        }
    }	
    public void RandomizeColonist(int index)
    {
        configurations[index].Randomize();
        configurations[index].appearance.Apply(avatars[index]);
    }
}
