/// <summary>
/// A transaction of the given type on the server, with its attributes.
/// </summary>
public class TransRequest
{
	public string TransType;
	public JSONObject Attributes = new JSONObject(JSONObject.Type.OBJECT);

	public JSONObject toJSON()
	{
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("transtype", TransType);
		json.AddField("attributes", Attributes);
		return json;
	}
}
