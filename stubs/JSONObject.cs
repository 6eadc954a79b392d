// Stand-in for the JSONObject library (not that library): a JSON tree with the members that the
// game calls; parsing is handed on to System.Text.Json and ToString writes compact JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public long i;
	public float f;
	public bool b;
	bool isInteger;

	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY || t == Type.OBJECT)
			list = new List<JSONObject>();
		if (t == Type.OBJECT)
			keys = new List<string>();
	}

	public JSONObject(string str) : this(str, -2, false, false)
	{
	}

	public JSONObject(string str, int maxDepth, bool storeExcessLevels, bool strict) : this(Type.NULL)
	{
		// maxDepth, storeExcessLevels and strict are ignored here, while the library honours them.
		using (JsonDocument doc = JsonDocument.Parse(str, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
			Fill(doc.RootElement);
	}

	public static JSONObject Create(string val)
	{
		return new JSONObject(val);
	}

	public bool IsString { get { return type == Type.STRING; } }

	void Fill(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT;
				list = new List<JSONObject>();
				keys = new List<string>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					keys.Add(p.Name);
					list.Add(From(p.Value));
				}
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				list = new List<JSONObject>();
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(From(item));
				break;
			case JsonValueKind.String:
				type = Type.STRING;
				str = e.GetString();
				break;
			case JsonValueKind.Number:
				type = Type.NUMBER;
				double d = e.GetDouble();
				isInteger = e.TryGetInt64(out i);
				if (!isInteger)
					i = (long)d;
				f = (float)d;
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				type = Type.BOOL;
				b = e.GetBoolean();
				break;
		}
	}

	static JSONObject From(JsonElement e)
	{
		JSONObject o = new JSONObject(Type.NULL);
		o.Fill(e);
		return o;
	}

	static JSONObject Number(long n)
	{
		return new JSONObject(Type.NUMBER) { i = n, f = n, isInteger = true };
	}

	public bool HasField(string name)
	{
		return keys != null && keys.Contains(name);
	}

	public JSONObject GetField(string name)
	{
		int at = keys == null ? -1 : keys.IndexOf(name);
		return at < 0 ? null : list[at];
	}

	public JSONObject this[string name]
	{
		get { return GetField(name); }
	}

	/// <summary>Sets field to the named number; false, leaving it as it was, when there is none.</summary>
	public bool GetField(ref int field, string name)
	{
		JSONObject v = GetField(name);
		if (v == null || v.type != Type.NUMBER)
			return false;
		field = (int)v.i;
		return true;
	}

	public void Add(int val)
	{
		Add(Number(val));
	}

	public void Add(float val)
	{
		Add(new JSONObject(Type.NUMBER) { i = (long)val, f = val });
	}

	public void Add(JSONObject obj)
	{
		if (type == Type.NULL)
		{
			type = Type.ARRAY;
			list = new List<JSONObject>();
		}
		list.Add(obj);
	}

	public void AddField(string name, int val)
	{
		AddField(name, Number(val));
	}

	public void AddField(string name, long val)
	{
		AddField(name, Number(val));
	}

	public void AddField(string name, string val)
	{
		AddField(name, new JSONObject(Type.STRING) { str = val });
	}

	public void AddField(string name, JSONObject obj)
	{
		if (type == Type.NULL)
		{
			type = Type.OBJECT;
			list = new List<JSONObject>();
			keys = new List<string>();
		}
		keys.Add(name);
		list.Add(obj);
	}

	public void SetField(string name, int val)
	{
		SetField(name, Number(val));
	}

	public void SetField(string name, string val)
	{
		SetField(name, new JSONObject(Type.STRING) { str = val });
	}

	void SetField(string name, JSONObject obj)
	{
		int at = keys == null ? -1 : keys.IndexOf(name);
		if (at < 0)
			AddField(name, obj);
		else
			list[at] = obj;
	}

	public void Clear()
	{
		if (list != null)
			list.Clear();
		if (keys != null)
			keys.Clear();
		str = null;
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		Write(sb);
		return sb.ToString();
	}

	static readonly JsonSerializerOptions quoting = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	void Write(StringBuilder sb)
	{
		switch (type)
		{
			case Type.OBJECT:
				sb.Append('{');
				for (int n = 0; n < list.Count; n++)
				{
					if (n > 0)
						sb.Append(',');
					sb.Append(JsonSerializer.Serialize(keys[n], quoting)).Append(':');
					list[n].Write(sb);
				}
				sb.Append('}');
				break;
			case Type.ARRAY:
				sb.Append('[');
				for (int n = 0; n < list.Count; n++)
				{
					if (n > 0)
						sb.Append(',');
					list[n].Write(sb);
				}
				sb.Append(']');
				break;
			case Type.STRING:
				sb.Append(JsonSerializer.Serialize(str ?? string.Empty, quoting));
				break;
			case Type.NUMBER:
				sb.Append(isInteger ? i.ToString(CultureInfo.InvariantCulture) : f.ToString("R", CultureInfo.InvariantCulture));
				break;
			case Type.BOOL:
				sb.Append(b ? "true" : "false");
				break;
			default:
				sb.Append("null");
				break;
		}
	}
}
