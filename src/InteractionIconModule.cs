using System;
using UnityEngine;

/// <summary>
/// Shows another icon for the furniture and its interactions: "icon" names the icon set, looked up
/// like furniture icons ("FurnitureIcons/&lt;icon&gt;Icon" and "...IconBig").
/// </summary>
[Serializable]
public class InteractionIconModule : Module
{
    public string icon;

    public Sprite GetIconBig()
    {
        return LoadSprite(icon + "IconBig");
    }

    public override Sprite GetInteractionIcon(Interaction interaction)
    {
        return LoadSprite(icon + "Icon");
    }

    /// <summary>
    /// Bundled Resources first, then asset bundles; null if neither has the sprite.
    /// </summary>
    private static Sprite LoadSprite(string spriteName)
    {
        Sprite sprite = Resources.Load<Sprite>("FurnitureIcons/" + spriteName);
        if (sprite == null)
        {
            sprite = AssetBundleLoader.GetSprite(spriteName);
        }
        return sprite;
    }
}
