using System.Collections.Generic;

/// <summary>
/// The records that one retrieve request found; each is a map from response type to its JSON.
/// </summary>
public class RetrieveResult
{
	JSONObject rows;

	public RetrieveResult(JSONObject rows)
	{
		this.rows = rows;
	}

	public int RetrievablesCount
	{
		get { return rows.list.Count; }
	}

	public Dictionary<string, JSONObject> GetRetrievable(int i)
	{
		JSONObject row = rows.list[i];
		Dictionary<string, JSONObject> ret = new Dictionary<string, JSONObject>();
		for (int k = 0; k < row.keys.Count; k++)
			ret.Add(row.keys[k], row.list[k]);
		return ret;
	}
}
