public interface iLivesManagerListener
{
	/// <summary>
	/// Called with the lives count on each change.
	/// </summary>
	void onLivesChanged(int lives);
}
