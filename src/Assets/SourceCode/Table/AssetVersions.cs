/*
 * Reads an asset's name, platform, build number and CRC from one CSV row, taking the CRC as
 * unsigned.
 */
namespace Table
{
	// アセットバージョンクラス
	public class AssetVersions : CsvObjWrapper
	{
		public AssetVersions(CsvObject csv) : base(csv) { }
		public string Name { get { return csvObject.GetValue("Name"); } }
		public string Platform { get { return csvObject.GetValue("Platform"); } }
		public int BuildNumber { get { return csvObject.GetValueInt("BuildNumber"); } }
		public uint GetCrc() { return csvObject.GetValueUint("Crc"); }
	}
}
