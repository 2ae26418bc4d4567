// Stand-in for LitJson.JsonReader and JsonToken: a token-by-token JSON reader over System.Text.Json's Utf8JsonReader.
using System;
using System.Text;
using System.Text.Json;

namespace LitJson
{
	public enum JsonToken
	{
		None, ObjectStart, PropertyName, ObjectEnd, ArrayStart, ArrayEnd, Int, Long, Double, String, Boolean, Null
	}

	public class JsonReader
	{
		readonly byte[] data;
		int position;
		JsonReaderState state = new JsonReaderState(new JsonReaderOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });

		public JsonToken Token { get; private set; }
		public object Value { get; private set; }

		public JsonReader(string json)
		{
			data = Encoding.UTF8.GetBytes(json);
		}

		// 次のトークンへ進む. 入力の終わりでは false.
		public bool Read()
		{
			ReadOnlySpan<byte> rest = new ReadOnlySpan<byte>(data, position, data.Length - position);
			var reader = new Utf8JsonReader(rest, true, state);
			Value = null;
			if (rest.Trim(" \t\r\n"u8).IsEmpty || !reader.Read())
			{
				Token = JsonToken.None;
				return false;
			}
			position += (int)reader.BytesConsumed;
			state = reader.CurrentState;
			switch (reader.TokenType)
			{
				case JsonTokenType.StartObject: Token = JsonToken.ObjectStart; break;
				case JsonTokenType.EndObject: Token = JsonToken.ObjectEnd; break;
				case JsonTokenType.StartArray: Token = JsonToken.ArrayStart; break;
				case JsonTokenType.EndArray: Token = JsonToken.ArrayEnd; break;
				case JsonTokenType.PropertyName: Token = JsonToken.PropertyName; Value = reader.GetString(); break;
				case JsonTokenType.String: Token = JsonToken.String; Value = reader.GetString(); break;
				case JsonTokenType.True:
				case JsonTokenType.False: Token = JsonToken.Boolean; Value = reader.GetBoolean(); break;
				case JsonTokenType.Null: Token = JsonToken.Null; break;
				case JsonTokenType.Number:
					bool integral = reader.ValueSpan.IndexOfAny((byte)'.', (byte)'e', (byte)'E') < 0;
					int i;
					long l;
					if (integral && reader.TryGetInt32(out i))
					{
						Token = JsonToken.Int; Value = i;
					}
					else if (integral && reader.TryGetInt64(out l))
					{
						Token = JsonToken.Long; Value = l;
					}
					else
					{
						Token = JsonToken.Double; Value = reader.GetDouble();
					}
					break;
			}
			return true;
		}
	}
}
