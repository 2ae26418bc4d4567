using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Data;

namespace Network
{
	public partial class LoginController
	{
		/// <summary>
		/// 常駐アセットの読み込み後、メニューと戦闘ですぐ使うものをキャッシュに読み込んでおく:
		/// 今の編成のユニット(プレハブとアイコン)と戦闘のタイトル演出 (preloadTitles).
		/// 同時に読み込むのは PreloadParallelCount 個まで. 全部終わったら (無くても) OnCompleteCacheLoad.
		/// </summary>
		protected IEnumerator PreloadCacheCo()
		{
			Phase = PhaseType.Preload;
			AssetLoader.SuspendUnload();

			List<System.Action> loads = new List<System.Action>();
			foreach (UnitData unit in GetFormationUnits())
			{
				Table.UnitData table = Table.TableManager.GetUnitData(unit.UnitID);
				string graphicPath = table.GetGraphicPath();
				loads.Add(() => Chara.UnitCache.GetUnitAsync(Chara.Util.GetPrefabPath(graphicPath), true, CompletePreload));
				loads.Add(() => Chara.UnitIconCache.GetIconAsync(Chara.Util.GetIconPath(graphicPath), true, CompletePreload));
			}
			foreach (string title in preloadTitles)
			{
				string name = title;
				loads.Add(() => TitleEffectManager.PreloadEffectAsync(name, CompletePreload));
			}

			preloadAssetTotal = loads.Count;
			preloadAssetCount = loads.Count;
			LoadingController.SetPreloadProgress(0f);
			if (OnProgressAction != null)
			{
				OnProgressAction(PhaseType.Preload, 0f, string.Empty);
			}

			if (loads.Count == 0)
			{
				var preloadTime = AnalyticsTracker.EndPerfCounter("PreloadCache");
				AnalyticsTracker.Timing("Loading", preloadTime, "PreloadCache", string.Empty);
				OnCompleteCacheLoad();
				yield break;
			}

			int started = 0;
			foreach (System.Action load in loads)
			{
				// 読み込み中 (始めた数 - 終わった数) が上限の間は待つ
				while (started - (preloadAssetTotal - preloadAssetCount) >= PreloadParallelCount)
				{
					yield return null;
				}
				started++;
				load();
			}
		}

		/// <summary>
		/// 今の編成に入っているユニット.
		/// </summary>
		protected List<UnitData> GetFormationUnits()
		{
			List<UnitData> units = new List<UnitData>();
			if (NewLoginData.UserFormation == null || NewLoginData.UserParty == null)
			{
				return units;
			}
			FormationData formation = NewLoginData.UserFormation.GetFormation(NewLoginData.UserData.CurrentFormation);
			if (formation == null)
			{
				return units;
			}
			foreach (string id in formation.GetInstanceIDs())
			{
				foreach (UnitData unit in NewLoginData.UserParty.Items)
				{
					if (unit.InstanceID == id && id != "0")
					{
						units.Add(unit);
						break;
					}
				}
			}
			return units;
		}
	}
}
