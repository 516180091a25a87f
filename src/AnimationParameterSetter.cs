using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sets parameters on the Animator of its object and remembers them, setting them all again when
/// the object is enabled, since an Animator loses its parameter values while its object is
/// inactive.
/// </summary>
public class AnimationParameterSetter : MonoBehaviour
{
    private readonly Dictionary<string, bool> boolParameters = new Dictionary<string, bool>();
    private readonly Dictionary<string, float> floatParameters = new Dictionary<string, float>();

    public void SetAnimationParameter(string name, bool value)
    {
        boolParameters[name] = value;
        GetComponent<Animator>().SetBool(name, value);
    }

    public void SetAnimationParameter(string name, float value)
    {
        floatParameters[name] = value;
        GetComponent<Animator>().SetFloat(name, value);
    }

    private void OnEnable()
    {
        Animator animator = GetComponent<Animator>();
        foreach (KeyValuePair<string, bool> parameter in boolParameters)
        {
            animator.SetBool(parameter.Key, parameter.Value);
        }
        foreach (KeyValuePair<string, float> parameter in floatParameters)
        {
            animator.SetFloat(parameter.Key, parameter.Value);
        }
    }
}
