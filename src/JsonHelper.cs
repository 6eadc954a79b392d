using UnityEngine;

/// <summary>
/// JsonUtility reads no top-level array, so arrays come wrapped as {"Items":[...]}.
/// </summary>
public static class JsonHelper
{
	[System.Serializable]
	private class Wrapper<T>
	{
		public T[] Items;
	}

	public static T[] FromJson<T>(string json)
	{
		Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
		return wrapper.Items;
	}
}
