public interface IUserLogedInStateChangedListener
{
	/// <summary>
	/// Carries no state, so the listener must read the login state back itself.
	/// </summary>
	void onLogedInStateChanged();
}
