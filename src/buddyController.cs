using UnityEngine;

/// <summary>
/// A buddy of the menu: keeps its colour and tints its sprite with it.
/// </summary>
public class buddyController : MonoBehaviour
{
	// indexed by crashHex.crashHexColor; NONE leaves the sprite untinted
	static readonly Color[] tints = new Color[] {
		new Color(1f, 1f, 1f), new Color(0.9f, 0.2f, 0.2f), new Color(0.3f, 0.8f, 0.3f),
		new Color(0.2f, 0.4f, 0.9f), new Color(1f, 0.85f, 0.2f), new Color(0.6f, 0.3f, 0.8f)
	};

	crashHex.crashHexColor buddyColor;

	public crashHex.crashHexColor BuddyColor
	{
		get { return buddyColor; }
	}

	public void setColor(crashHex.crashHexColor c)
	{
		buddyColor = c;
		GetComponent<SpriteRenderer>().color = tints[(int)c];
	}
}
