public interface IRestInterfaceListener
{
	/// <summary>
	/// Both outcomes carry a ResultBase, whether the request succeeded or failed.
	/// </summary>
	void onResult(ResultBase mres);
	void onError(ResultBase mres);
}
