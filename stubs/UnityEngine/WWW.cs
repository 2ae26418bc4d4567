// Stands in for UnityEngine.WWW and WWWForm: form encoding, and requests answered by a handler that the host registers (no socket).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	// What the game asked for: handed to WWW.Handler.
	public class WWWRequest
	{
		public string Url;
		public string Method;								// "GET" or "POST"
		public byte[] Body;									// null for GET
		public Dictionary<string, string> Headers;			// request headers as the game gave them
		public bool IsBundle;								// WWW.LoadFromCacheOrDownload
		public int Version = -1;							// bundle version (IsBundle only)
		public uint Crc;									// bundle CRC (IsBundle only)
	}

	// The answer of the host's handler.
	public class WWWResponse
	{
		public int StatusCode = 200;
		public byte[] Body = new byte[0];
		public Dictionary<string, string> Headers = new Dictionary<string, string>();
		public AssetBundle AssetBundle;						// for bundle downloads
		public string Error;								// set to make the transfer itself fail
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		// The host's handler: called once, when the WWW is created. No handler or a null answer: connection refused.
		public static Func<WWWRequest, WWWResponse> Handler;

		readonly int startFrame;
		readonly WWWResponse response;
		readonly string failure;
		Texture2D loadedTexture;

		public WWW(string url) : this(url, null, null, new WWWRequest())
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers, new WWWRequest())
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, new Dictionary<string, string>(), new WWWRequest())
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, new WWWRequest())
		{
		}

		WWW(string url, byte[] postData, Dictionary<string, string> headers, WWWRequest request)
		{
			this.url = url;
			startFrame = Time.frameCount;
			request.Url = url;
			request.Method = postData != null ? "POST" : "GET";
			request.Body = postData;
			request.Headers = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
			response = Handler != null ? Handler(request) : null;
			if (response == null)
				failure = "Cannot connect to destination host";
			else if (response.Error != null)
				failure = response.Error;
			else if (response.StatusCode < 200 || response.StatusCode > 299)
				failure = StatusLine(response.StatusCode);
			else if (request.IsBundle && response.AssetBundle == null)
				failure = "The AssetBundle '" + url + "' can't be loaded because it was not built with the right version or build target.";
			if (request.IsBundle && failure == null)
				Caching.MarkCached(url, request.Version);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return LoadFromCacheOrDownload(url, version, 0u);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			WWWRequest request = new WWWRequest();
			request.IsBundle = true;
			request.Version = version;
			request.Crc = crc;
			return new WWW(url, null, null, request);
		}

		// "<code> <reason phrase>", as Unity reports an HTTP error.
		static string StatusLine(int code)
		{
			string name = Enum.IsDefined(typeof(HttpStatusCode), code) ? ((HttpStatusCode)code).ToString() : "";
			return (code + " " + Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ")).Trim();
		}

		public string url { get; private set; }

		// Done on any frame after the one it was made in.
		public bool isDone { get { return Time.frameCount > startFrame; } }

		public override bool keepWaiting { get { return !isDone; } }

		public float progress { get { return isDone ? 1f : 0f; } }

		public string error { get { return isDone ? failure : null; } }

		public byte[] bytes
		{
			get { return isDone && response != null && response.Error == null ? response.Body : new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		// Header names in upper case, with Unity's "STATUS" line; empty when no answer came.
		public Dictionary<string, string> responseHeaders
		{
			get
			{
				Dictionary<string, string> headers = new Dictionary<string, string>();
				if (!isDone || response == null || response.Error != null)
					return headers;
				headers["STATUS"] = ("HTTP/1.1 " + StatusLine(response.StatusCode)).Trim();
				foreach (KeyValuePair<string, string> pair in response.Headers)
					headers[pair.Key.ToUpperInvariant()] = pair.Value;
				return headers;
			}
		}

		// Reading the bundle waits for the download, as Unity's WWW does (AssetLoader.Load reads it without yielding).
		public AssetBundle assetBundle
		{
			get { return failure == null ? response.AssetBundle : null; }
		}

		// A blank texture of the image's size (a PNG body), else Unity's 8x8 "not an image" texture.
		public Texture2D texture
		{
			get
			{
				if (!isDone)
					return null;
				if (loadedTexture == null)
				{
					loadedTexture = Texture2D.ReadPngSize(bytes, out int w, out int h) ? new Texture2D(w, h) : new Texture2D(8, 8);
					loadedTexture.name = url;
				}
				return loadedTexture;
			}
		}

		public Texture2D textureNonReadable { get { return texture; } }

		public void Dispose()
		{
		}
	}

	public class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0)
				body.Append('&');
			body.Append(Escape(fieldName)).Append('=').Append(Escape(value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		// application/x-www-form-urlencoded: UTF-8 bytes, letters, digits and "-_.*" kept, space as '+', others %XX.
		static string Escape(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s ?? ""))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
					sb.Append(c);
				else if (c == ' ')
					sb.Append('+');
				else
					sb.Append('%').Append(b.ToString("X2"));
			}
			return sb.ToString();
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}
	}
}
