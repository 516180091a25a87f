using System.IO;
using UnityEngine;

/// <summary>
/// Photo studio tool: renders its camera into a texture of the given size and writes it as a PNG
/// into the photos folder of the persistent data path.
/// </summary>
public class TextureSaver : MonoBehaviour
{
    public Camera photoCamera;
    public int width = 512;
    public int height = 512;

    public void SaveTexture(string fileName)
    {
        RenderTexture renderTexture = new RenderTexture(width, height, 24);
        photoCamera.targetTexture = renderTexture;
        photoCamera.Render();
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTexture;
        Texture2D photo = new Texture2D(width, height, TextureFormat.ARGB32, false);
        photo.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        photo.Apply();
        RenderTexture.active = previous;
        photoCamera.targetTexture = null;

        string folder = Path.Combine(Application.persistentDataPath, "photos");
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, fileName + ".png"), photo.EncodeToPNG());
        print("saved photo to " + folder + "/" + fileName + ".png");
    }
}
