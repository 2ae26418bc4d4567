/*
 * Turns a reward string such as "Unit(42)" into an icon. Splitting on '(', ')' and ':' gives the
 * kind, which picks a factory from a table built on first use, and the ID passed to its Create. An
 * unknown kind throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;	// List.

namespace Menu
{
// 報酬アイコンを読み込み検出して、可能ならアイコンプレハブ作って返す.
public class PresentIconLoader
{
	private static Dictionary<string, IPresentIconFoctory> factories_;

	public static UnityEngine.GameObject LoadIconPref(string param)
	{
		if (factories_ == null)
		{
			initFactories();
		}

		string [] kind_and_id = param.Split("():".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		return factories_[kind_and_id[0]].Create(kind_and_id[1]);
	}

	protected static void initFactories()
	{
		factories_ = new Dictionary<string, IPresentIconFoctory>();
		factories_["Unit"] = AutoloadSingleton<PresentIconUnitFactory>.Instance;
		factories_["Material"] = AutoloadSingleton<PresentIconMaterialFactory>.Instance;
		factories_["Item"] = AutoloadSingleton<PresentIconItemFactory>.Instance;
	}
};

} // namespace Menu
