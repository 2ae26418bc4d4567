/*
 * ScriptableObject asset that stores a build's version type name and version string.
 */
using UnityEngine;

namespace Common
{
	public class BuildVersion : ScriptableObject
	{
		public string VersionName;			// 自動配信用バージョン種別名
		public string BuildVersionStr;	// 自動配信バージョン
	};
}
