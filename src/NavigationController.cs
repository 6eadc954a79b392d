using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The popup stack of the popup canvas: only the top popup shows. A popup that closes calls Pop,
/// and the one below shows again.
/// </summary>
public class NavigationController : MonoBehaviour
{
	List<GameObject> popups = new List<GameObject>();

	public void Push(GameObject popup)
	{
		if (popups.Count > 0)
			popups[popups.Count - 1].SetActive(false);
		popup.transform.SetParent(transform);
		popup.SetActive(true);
		popups.Add(popup);
	}

	public void Pop()
	{
		GameObject top = popups[popups.Count - 1];
		popups.RemoveAt(popups.Count - 1);
		Destroy(top);
		if (popups.Count > 0)
			popups[popups.Count - 1].SetActive(true);
	}
}
