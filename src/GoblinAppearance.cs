using System;
using UnityEngine;

/// <summary>
/// Goblins are one-piece models that differ only in their skin tint.
/// </summary>
[Serializable]
public class GoblinAppearance : Appearance
{
    private static readonly Color[] skinColors =
    {
        new Color(0.42f, 0.55f, 0.24f),
        new Color(0.33f, 0.47f, 0.22f),
        new Color(0.51f, 0.58f, 0.30f),
        new Color(0.38f, 0.44f, 0.29f)
    };

    private Color skinColor = skinColors[0];

    public override void Randomize(Gender gender)
    {
        skinColor = skinColors[UnityEngine.Random.Range(0, skinColors.Length)];
    }

    /// <summary>
    /// Goblins have no portrait copy, so a null model is skipped.
    /// </summary>
    public override void Apply(GameObject gameObject)
    {
        if (gameObject == null) return;

        foreach (SkinnedMeshRenderer skinnedMesh in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            skinnedMesh.material.color = skinColor;
        }
    }
}
