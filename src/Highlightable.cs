/*
 * Hides its highlight object at start; CustomUpdate is an empty virtual hook.
 */
using UnityEngine;

public class Highlightable : MonoBehaviour
{
    public GameObject hightlightGameObject;

    void Start()
    {
        hightlightGameObject.SetActive(false);
    }

    public virtual void CustomUpdate()
    {
    }

}
