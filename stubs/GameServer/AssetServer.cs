// Part of the stand-in of the game's server: the asset server, which answers WWW.LoadFromCacheOrDownload for the bundles of the AssetVersions table with an AssetBundle reading src/Assets/Game/ABResources/.
using System.IO;
using Table;
using UnityEngine;

namespace GameServer
{
	public static class AssetServer
	{
		/// <summary>The host the login answer names (EnvironmentData.Asset); the client adds BuildNumber + "/Android".</summary>
		public const string Host = "https://production-asset.soulknights.example/";

		public static WWWResponse Answer(WWWRequest request)
		{
			string root = Common.Define.CombineServerURL(Host) + "/";
			if (!request.Url.StartsWith(root))
			{
				return null;
			}
			WWWResponse response = new WWWResponse();
			string name = request.Url.Substring(root.Length);
			AssetVersions version = Tables.Wrap<AssetVersions>(Tables.Row(TableManager.TableType.AssetVersions, Common.Define.GetPlatformName(), name + "-" + Common.Define.BuildNumber));
			if (version == null)
			{
				response.StatusCode = 404;
			}
			else if (request.Crc != 0 && request.Crc != version.GetCrc())
			{
				response.Error = "CRC Mismatch. Provided " + request.Crc + ", calculated " + version.GetCrc() + " from data. Will not load AssetBundle '" + name + "'";
			}
			else
			{
				response.AssetBundle = new AssetBundle(Path.Combine(EngineHost.SrcFolder, "Assets", "Game", "ABResources"));
			}
			return response;
		}
	}
}
