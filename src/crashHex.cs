using UnityEngine;

/// <summary>
/// A hexagon of the board; its colour is one of five, or NONE.
/// </summary>
public class crashHex : MonoBehaviour
{
	public enum crashHexColor
	{
		NONE = 0,
		RED = 1,
		GREEN = 2,
		BLUE = 3,
		YELLOW = 4,
		PURPLE = 5
	}
}
