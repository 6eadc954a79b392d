/// <summary>
/// The figures of one level played, kept as a JSON object that goes to the server with the level.
/// </summary>
public class LevelMetrics
{
	JSONObject metrics;

	public LevelMetrics()
	{
		metrics = new JSONObject(JSONObject.Type.OBJECT);
	}

	public JSONObject toJSON()
	{
		return metrics;
	}
}
