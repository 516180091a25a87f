/*
 * Shows or hides a selection marker; it starts unselected from Awake, before any Start runs.
 */
using UnityEngine;

public class SelectablePanel : MonoBehaviour
{
    public GameObject selectionObject;

    void Awake()
    {
        SetSelected(false);
    }

    public void SetSelected(bool selected)
    {
        selectionObject.SetActive(selected);
    }
}
