// Stand-in for the NetServ.Net.Json library, which no package registry serves. It holds only the
// members that Talbenor.Drawing calls, and hands the parsing itself to Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NetServ.Net.Json
{
	/// <summary>
	/// Any JSON value. A JSON null is held as null.
	/// </summary>
	public interface IJsonType
	{
	}

	public class JsonObject : Dictionary<string, IJsonType>, IJsonType
	{
	}

	public class JsonArray : List<IJsonType>, IJsonType
	{
	}

	public class JsonNumber : IJsonType
	{
		public JsonNumber(double value) { Value = value; }
		public double Value { get; private set; }
	}

	public class JsonString : IJsonType
	{
		public JsonString(string value) { Value = value; }
		public string Value { get; private set; }

		/// <summary>
		/// Lets a JsonString be compared with a string.
		/// </summary>
		public static implicit operator string(JsonString s) { return s == null ? null : s.Value; }
	}

	public class JsonBoolean : IJsonType
	{
		public JsonBoolean(bool value) { Value = value; }
		public bool Value { get; private set; }
	}

	/// <summary>
	/// Reads JSON text from a TextReader.
	/// </summary>
	public class JsonParser
	{
		private TextReader m_Reader;
		private bool m_CloseReader;

		public JsonParser(TextReader reader, bool closeReader)
		{
			m_Reader = reader;
			m_CloseReader = closeReader;
		}

		/// <summary>
		/// Parses a JSON object; throws when the text is not one.
		/// </summary>
		public JsonObject ParseObject()
		{
			JsonTextReader reader = new JsonTextReader(m_Reader);
			reader.DateParseHandling = DateParseHandling.None;
			reader.CloseInput = m_CloseReader;
			try
			{
				return (JsonObject)Convert(JObject.Load(reader));
			}
			finally
			{
				reader.Close();
			}
		}

		private static IJsonType Convert(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					JsonObject obj = new JsonObject();
					foreach (JProperty property in ((JObject)token).Properties())
						obj[property.Name] = Convert(property.Value);
					return obj;
				case JTokenType.Array:
					JsonArray array = new JsonArray();
					foreach (JToken item in token)
						array.Add(Convert(item));
					return array;
				case JTokenType.Integer:
				case JTokenType.Float:
					return new JsonNumber((double)token);
				case JTokenType.Boolean:
					return new JsonBoolean((bool)token);
				case JTokenType.Null:
					return null;
				default:
					return new JsonString((string)token);
			}
		}
	}
}
