using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A news message from the web server for the main menu: an image shown in the menu.
/// </summary>
public class CustomMessageInfo
{
    public string imageURL;

    /// <summary>
    /// Downloaded from imageURL after the message arrived; null when there is no image.
    /// </summary>
    [JsonIgnore]
    public Texture2D imageTexture;
}
