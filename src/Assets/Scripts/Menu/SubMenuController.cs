/*
 * Provides the shared base for submenu panels. It records which menu controller owns the panel,
 * builds a table of its labels by reading their GameObject names, and fills those labels through
 * SetText. Panel enter and leave transitions either play through an AnimationController, whose
 * animation events arrive in OnEvent, or, when there is no animation controller, act on the menu
 * controller directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Menu {
public class SubMenuParam
{
	public ISubMenuPreloader preloader = null;
}

public abstract class SubMenuController : MonoBehaviour
{
	/// <summary>
	/// One collected label, its optional size constraint, and the format string that SetText
	/// applies.
	/// </summary>
	protected class LabelInfo
	{
		// label
		public UILabel label;
		public LabelConstraint cons;
		// フォーマット
		public string format;
	}
	
	// メニューコントローラ
	protected MenuController menuController;
	// アニメーションコントローラ
	protected AnimationController<SubMenuAnimationHandler> animController = null;
	// テキスト情報
	private Dictionary<string, LabelInfo> labels = new Dictionary<string, LabelInfo> ();

	public void SetMenuController (MenuController menu)
	{
		menuController = menu;
	}
	
	public MenuController GetMenuController ()
	{
		return menuController;
	}
	
	/// <summary>
	/// Labels are collected once at Awake, so labels created later are not in the table.
	/// </summary>
	protected virtual void Awake ()
	{
		animController = new AnimationController<SubMenuAnimationHandler> (gameObject, OnEvent);
		
		// 全ラベルを収集
		CollectLables ();
	}

	//全てのラベルを収集
	protected void CollectLables ()
	{
		labels.Clear ();
		// Passing true also collects labels on inactive children.
		UILabel[] lbs = GetComponentsInChildren<UILabel> (true);

		foreach (UILabel label in lbs)
		{
			// ラベル名-1-[key:****]という名前ならば、***を言語別文字列で置き換える
			if (label.name.StartsWith ("label")) {
				// A name such as "label:Title(key:Foo)" gives "Title(key:Foo)" after the first
				// colon, which splits into "Title" and "key:Foo", and the format then becomes the
				// localized string for "Foo". With no colon, IndexOf returns -1 and the whole name
				// is kept.
				int colonPos = label.name.IndexOf (':');
				string name = label.name.Substring (colonPos + 1);
				string[] split = name.Split ("()".ToCharArray (), StringSplitOptions.RemoveEmptyEntries);

				if (split.Length >= 2) {
					string labelName = split [0];
					string format = split [1];

					// formatが"key:"で始まっていれば言語別リソースを取得して置き換え
					if (split [1].StartsWith ("key:")) {
						format = Common.LocalizeManager.GetLocalizeString (split [1].Substring (4));
					}

					LabelInfo info = new LabelInfo ();
					info.label = label;
					info.format = format;
					info.cons = label.GetComponent<LabelConstraint> ();

					// Names with fewer than two parts are skipped, and a duplicate label name
					// replaces the earlier entry.
					labels [labelName] = info;
				}
			}
		}
	}

	// テキスト
	private void SetLabelText (string labelName, string formatOverride, params object[] args)
	{
		if (labels.ContainsKey (labelName)) {
			LabelInfo info = labels [labelName];
			// An empty or null override falls back to the format stored when labels were
			// collected.
			string format = !string.IsNullOrEmpty (formatOverride) ? formatOverride : info.format;
			
			// フォーマット
			info.label.text = string.Format (format, args);
			
			// 文字数に応じた拡大率調整
			if(info.cons != null)
			{
				info.cons.UpdateLabel ();
			}
		} else {
			Common.Debug.LogErrorFormat ("Invalid label name : {0}", labelName);
		}
	}
	
	protected void SetText (string labelName, string text)
	{
		// The text is passed as the single format argument, so the stored format decides where it
		// appears.
		SetLabelText (labelName, string.Empty, text);
	}

	protected void SetText (string labelName, params object[] args)
	{
		SetLabelText (labelName, string.Empty, args);
	}

	protected void SetText (string labelName, string format, params object[] args)
	{
		SetLabelText (labelName, format, args);
	}
	
	public virtual void Init (SubMenuParam param)
	{
	}
	
	public virtual void CloseMenu ()
	{
		PlayBack ();
		menuController.ShowMapMenu ();
	}
	
	public virtual void PopMenu ()
	{
		PlayBack ();
		menuController.PopPanel(null);
	}
	
	public virtual void PreloadAsync ()
	{
	}
	
	public virtual void OnEnter (PanelTransitionType ptType)
	{
		// ここにサブメニュー間でパネルの共通遷移アニメーションを入れる
		// UIGuardTranspを開く
		PreloadAsync ();
		
		menuController.ShowUIGuardTransp (false);
		
		// With an animation, fading and panel loading wait for the animation events handled in
		// OnEvent. Without one, the fader is cleared right away.
		if (animController != null) {
			animController.OnTrigger (SubMenuAnimationHandler.GetTransitionId (ptType, PanelTransitionPhase.In));
		} else {
			menuController.ShowUIFader (false);
		}
	}
	
	public virtual void OnLeave (PanelTransitionType ptType)
	{
		// ここにサブメニュー間でパネルの共通遷移アニメーションを入れる
		// UIGuardTranspを閉じる
		menuController.ShowUIGuardTransp (true);
		
		// With no animation controller, the follow-up work that the "End" event would trigger runs
		// here immediately.
		if (animController != null) {
			animController.OnTrigger (SubMenuAnimationHandler.GetTransitionId (ptType, PanelTransitionPhase.Out));
		} else {
			menuController.AllowPanelLoad ();
			menuController.OnSubMenuAnimationEnd ();
		}
	}
	
	public void PlayPositive ()
	{
		Sound.SoundManager.PlaySE ("GS_Select_Positive");
	}
	
	public void PlayNegative ()
	{
		Sound.SoundManager.PlaySE ("GS_Select_Negative");
	}

	public void PlayBack ()
	{
		Sound.SoundManager.PlaySE ("GS_Select_Back");
	}

	protected void OnEvent (SubMenuAnimationHandler sender, string param)
	{
		if (menuController == null) {
			return;	
		}

		// Event parameters are split on spaces, tabs, commas and parentheses, and only the first
		// token selects the action.
		string[] split = param.Split (" \t,()".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		
		if (split [0] == "End") {
			// トランジションアニメの終了
			menuController.ShowUIFader (false);
			menuController.AllowPanelLoad ();
			menuController.OnSubMenuAnimationEnd ();
		} else if (split [0] == "FadeIn") {
			// フェードインアニメの始まり
			menuController.ShowUIFader (false);
		} else if (split [0] == "FadeOut") {
			// フェードアウトアニメの開始
			menuController.ShowUIFader (true);
		} else if (split [0] == "LoadNext") {
			// 非同期パネルのロード開始
			menuController.AllowPanelLoad ();
		}
	}
}

}
