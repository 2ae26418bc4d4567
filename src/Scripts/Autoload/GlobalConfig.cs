/*
 * Exposes the version string held in the singleton's buildVer field as a static property, read
 * through Instance on every access.
 */
using UnityEngine;
using Common;

public class GlobalConfig : AutoloadSingleton<GlobalConfig> {
	public BuildVersion buildVer;		///< ビルドバージョン.

	public static string BuildVersionStr{
		get{ return Instance.buildVer.BuildVersionStr; }
	}
}
