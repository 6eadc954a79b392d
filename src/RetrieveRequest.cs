using System.Collections.Generic;

/// <summary>
/// Asks for the records of one object type whose fields equal the filter values (a filter "f_X"
/// is matched against field X), each with the response types named.
/// </summary>
public class RetrieveRequest
{
	public string ObjectType;
	public Dictionary<string, object> Filter = new Dictionary<string, object>();
	public List<string> ResponseTypes = new List<string>();

	public JSONObject toJSON()
	{
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("objecttype", ObjectType);
		JSONObject filter = new JSONObject(JSONObject.Type.OBJECT);
		foreach (KeyValuePair<string, object> f in Filter)
		{
			if (f.Value is int)
				filter.AddField(f.Key, (int)f.Value);
			else
				filter.AddField(f.Key, f.Value.ToString());
		}
		json.AddField("filter", filter);
		json.AddField("responsetypes", string.Join(",", ResponseTypes));
		return json;
	}
}
