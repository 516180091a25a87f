/*
 * Shows a construction's cost string with a background stretched to the text width, tinted white
 * when the player can afford it and red otherwise.
 */
using UnityEngine;

public class ResourcesPopup : MonoBehaviour
{
	public TextMesh text;
	public SpriteRenderer background;

	public const float baseWidth = 20;

	public void UpdateValues(ConstructionDescription desc, int parts)
	{
		SetText(desc.GetResourceCostString(parts));
		if (desc.CanPlayerAfford(parts))
		{
			SetBackgroundColor(new Color(1, 1, 1, 0.5f));
		}
		else
		{
			SetBackgroundColor(new Color(1, 0, 0, 0.5f));
		}
	}

	private void SetText(string str)
	{
		text.text = str;
		// A text width equal to baseWidth gives scale 1, and a width of 40 gives scale 2.
		background.transform.localScale = new Vector3(GetWidth(text) / baseWidth, 1, 1);
	}

	private void SetBackgroundColor(Color color)
	{
		background.color = color;
	}

	/// <summary>
	/// Sums the advance of each character the font has info for; characters without info add no
	/// width.
	/// </summary>
	private static float GetWidth(TextMesh mesh)
	{
		float width = 0;
		string text = mesh.text;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			CharacterInfo info;
			if (mesh.font.GetCharacterInfo(c, out info, mesh.fontSize, mesh.fontStyle))
			{
				width += info.advance;
			}
		}

		return width * mesh.characterSize * 0.1f;
	}
}
