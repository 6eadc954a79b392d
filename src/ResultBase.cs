/// <summary>
/// The server's answer: Response holds one entry in "results" per request sent; Error is set, and
/// Response null, when the server failed or could not be reached.
/// </summary>
public class ResultBase
{
	public JSONObject Response;
	public string Error;
}
