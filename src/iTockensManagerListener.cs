public interface iTockensManagerListener
{
	/// <summary>
	/// Carries no value, unlike onLivesChanged, so the count must be read elsewhere.
	/// </summary>
	void onTockensChanged();
}
