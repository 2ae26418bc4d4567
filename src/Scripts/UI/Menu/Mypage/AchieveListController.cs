/*
 * Builds the achievement list from the achievement table and the user's flags, shows a detail
 * dialog for a tapped row, and sends the request to receive its reward. Init stores the scroll
 * param and calls RebuildUI, which clears the grid, filters and sorts the table entries and adds
 * one icon per entry, each wired to OpenDialog. OpenDialog records the entry in currentItem, and
 * Receive reads it to send the request. The dialog's "Close" animation event hides it and clears
 * currentItem. After a successful receive the login data is replaced by the server response and
 * the list is rebuilt, so the rows reflect the new flags.
 */
using UnityEngine;
using Network;
using Data;
using Table;
using System.Collections.Generic;
using Util;


namespace Menu
{
	using Localization = Common.LocalizeManager;
	public class AchieveListController : SubMenuController
	{
		/// <summary>
		/// Holds the param given to Init, or a fresh ScrollParam when the param is of another type.
		/// </summary>
		protected ScrollParam listParam;

		#region Prefabs
		public UIScrollView scrollView = null;
		public UITable grid = null;
		public GameObject listIcon = null;
		public GameObject bottomSpacer = null;
		public AnimationDriver dialogDriver = null;
		#endregion

		#region Privates
		/// <summary>
		/// Entry currently shown in the dialog; set by OpenDialog, cleared by the dialog's Close
		/// event and as soon as Receive has sent its request.
		/// </summary>
		protected Table.AchieveTable currentItem = null;
		/// <summary>
		/// Per-row state computed once in RebuildUI, used both to sort the rows and to configure
		/// each icon; RebuildUI always sets hidden to false.
		/// </summary>
		protected class AchieveData
		{
			public Table.AchieveTable info;
			public bool fulfiled;
			public bool hidden;
			public bool received;
		}
		#endregion

		#region Functions
		protected override void Awake()
		{
			base.Awake();

			if (dialogDriver != null)
			{
				// Hiding the dialog and dropping currentItem only when the close animation reports
				// "Close" lets the animation finish before the object is deactivated.
				dialogDriver.OnAnimationEvent += delegate(string eventName)
				{
					if (eventName == "Close")
					{
						dialogDriver.gameObject.SetActive(false);
						currentItem = null;
					}
				};

				dialogDriver.gameObject.SetActive(false);
			}
		}

		public override void Init(SubMenuParam param)
		{
			if (param is ScrollParam)
			{
				listParam = param as ScrollParam;
			}
			else
			{
				listParam = new ScrollParam();
			}
			RebuildUI();

			if (dialogDriver != null)
			{
				dialogDriver.gameObject.SetActive(false);
			}
		}

		public void OnClose()
		{
		}

		public void OnTap(UserListIconController sender)
		{
		}

	
		/// <summary>
		/// Ranks fulfilled-but-unreceived rows first (0), unfulfilled next (1) and received last
		/// (2), with received winning over fulfilled; ties sort by table Index ascending. Example:
		/// a is fulfilled, unreceived, Index 5 and b is received, Index 1, so 0 - 2 = -2 and a
		/// comes first.
		/// </summary>
		protected static int CompareAchieveData(AchieveData a, AchieveData b)
		{
			int priA = a.received ? 2 : a.fulfiled ? 0 : 1;
			int priB = b.received ? 2 : b.fulfiled ? 0 : 1;
	
			if (priA != priB)
			{
				return priA - priB;
			}
			return a.info.Index - b.info.Index;
		}
	
		public void RebuildUI()
		{
			// Children are detached before Destroy, which only takes effect at the end of the
			// frame, so the old rows are no longer in the table when the new ones are added and
			// laid out.
			foreach (Transform child in grid.GetChildList()) {
				child.parent = null;
				Destroy(child.gameObject);
			}
	
			UserFlag userFlag = menuController.LoginData.UserFlag;
			List<AchieveData> allDataList = new List<AchieveData>();
			string prevType = string.Empty;
			bool prevFulfiled = false;
			// Keeps fulfilled entries, plus an unfulfilled entry only when the previously kept
			// entry has the same Type and was fulfilled. Example: entries of one Type with Values
			// 10, 50, 100, 200 and a flag Value of 60 keep 10 and 50 (fulfilled) and 100 (the next
			// target); 200 is skipped because the kept entry before it was unfulfilled. A Type
			// whose first entry is unfulfilled shows nothing.
			foreach (Table.AchieveTable entity in Table.TableManager.GetAchieveTable())
			{
				if(entity.IsActive != 1)continue;

				// The flag named by Type holds the progress counter; the flag named by GetFlagName
				// marks the reward as received.
				UserFlagData flagData = userFlag.GetFlag(entity.Type);
				UserFlagData recvData = userFlag.GetFlag(entity.GetFlagName());
				bool fulfiled = false;
				bool hidden   = false;

				if ((flagData != null) && (flagData.Value >= entity.Value))
				{
					fulfiled = true;
				}

				if (prevType == entity.Type)
				{
					if (!fulfiled && !prevFulfiled) continue;
				}
				else if (!fulfiled)
				{
					continue;
				}

				AchieveData data = new AchieveData();
				data.info      = entity;
				data.fulfiled  = fulfiled;
				data.hidden    = hidden;
				data.received  = (recvData != null) && (recvData.Value > 0);
				allDataList.Add(data);

				// Updated only for kept entries, so skipped rows never become the reference for
				// the next one.
				prevType = entity.Type;
				prevFulfiled = fulfiled;
			}
			allDataList.Sort(CompareAchieveData);
			foreach (AchieveData data in allDataList)
			{
				GameObject container = NGUITools.AddChild(grid.gameObject, listIcon);
				ListAchieveController achieveListIcon = container.GetComponent<ListAchieveController>();
				if (achieveListIcon != null)
				{
					achieveListIcon.AchieveInfo = data.info;
					achieveListIcon.IsFulfiled = data.fulfiled;
					achieveListIcon.IsHidden = data.hidden;
					achieveListIcon.IsReceived = data.received;
					achieveListIcon.Reload();
					// Each icon passes its own entry back, so one handler serves every row.
					achieveListIcon.OnClick += delegate (ListAchieveController sender) {
						OpenDialog(sender.AchieveInfo);
					};
				}
			}

			// Added after the sorted rows so the spacer always sits at the end of the table.
			NGUITools.AddChild(grid.gameObject, bottomSpacer);
			grid.repositionNow = true;

			// Scroll is reset after the table is rebuilt so the view starts at the top and stays
			// inside the new content bounds.
			scrollView.ResetPosition();
			scrollView.RestrictWithinBounds(true);
		}

		public void OpenDialog(Table.AchieveTable entity)
		{
			UserFlag userFlag = menuController.LoginData.UserFlag;
			UserFlagData flagData = userFlag.GetFlag(entity.Type);
			UserFlagData recvData = userFlag.GetFlag(entity.GetFlagName());

			currentItem = entity;

			if (dialogDriver != null)
			{
				bool fulfiled = false;
				// Here an entry counts as received only when its receive flag equals exactly 1.
				bool received = (recvData != null) ? (recvData.Value == 1) : false;

				if ((flagData != null) && (flagData.Value >= entity.Value))
				{
					fulfiled = true;
				}

				dialogDriver.SetParameter("Title", entity.Title);
				dialogDriver.SetParameter("Desc", entity.Desc);
				dialogDriver.SetParameter("Reward", Localization.GetLocalizeString("SysMsg_AchieveList_Prize") + Util.Presents.ToShortString(entity.Presents));
				dialogDriver.SetParameter("Medal", (fulfiled == false) ? "NoMedal" : (entity.Medal + "Medal"));
				// Progress is the flag value over the target, clamped to 0..1; Percent is the same
				// ratio as an integer clamped to 0..100. Example: 30 of 120 gives 0.25, 25 and
				// "30/120"; 150 of 120 gives 1.0, 100 and "150/120".
				dialogDriver.SetParameter("Progress", Mathf.Clamp((float)flagData.Value / entity.Value, 0.0f, 1.0f));
				dialogDriver.SetParameter("Percent", string.Format(Localization.GetLocalizeString("SysMsg_AchieveList_Prog"), Mathf.Clamp((int)((float)flagData.Value / entity.Value * 100.0f), 0, 100)));
				dialogDriver.SetParameter("CurrentNum", string.Format("{0:#,0}/{1:#,0}", flagData.Value, entity.Value));
				dialogDriver.SetParameter("CanReceive", !received);
				dialogDriver.SetParameter("IsFulfilled", fulfiled);
				dialogDriver.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Does nothing unless OpenDialog has set currentItem. Shows the UI guard, sends the
		/// request and attaches handlers: on result the response is parsed into a new
		/// UserLoginData, applied, the dialog closed, the guard dropped and the list rebuilt; on
		/// error the dialog is closed and the server message shown. currentItem is cleared at once,
		/// so a second call before the dialog is reopened sends nothing.
		/// </summary>
		public void Receive()
		{
			if (currentItem != null)
			{
				menuController.ShowUIGuard(true);
				Achieve.ReceiveRequest(menuController.UserData, currentItem);
				AutoloadSingleton<Achieve>.Instance.AttachResultEvent(delegate (Network.NetworkController<Network.Achieve> sender) {
					string result = Achieve.Result;
					UserLoginData loginData = new UserLoginData(null, null);
					AwsJsonSerializer.Serialize(result, loginData);
					menuController.UpdateLoginData(loginData);
					
					dialogDriver.Play("Close");
					menuController.ShowUIGuard(false);

					RebuildUI();
				});
				AutoloadSingleton<Achieve>.Instance.AttachErrorEvent(delegate (Network.NetworkController<Network.Achieve> sender) {
					dialogDriver.Play("Close");
					menuController.ShowUIGuard(false);
					menuController.ShowOKDialog("Server error", sender.error, "OK");
				});
				currentItem = null;
			}
		}
		#endregion
	}
}
