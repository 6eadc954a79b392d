using UnityEngine;

public interface IImageDownloadedListener
{
	/// <summary>
	/// Called with the Sprite made from a downloaded image.
	/// </summary>
	void onImageDownloaded(Sprite s);
}
