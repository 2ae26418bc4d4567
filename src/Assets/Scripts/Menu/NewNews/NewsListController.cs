/*
 * Shows news entries in an adaptive grid and opens a news dialog when one is tapped. Init takes
 * the given ScrollParam or makes a new one, then builds from the cached newsList or fetches it.
 * Update keeps the scroll value in listParam while the list is displayed, so a later Init restores
 * the position.
 */
using UnityEngine;
using Data;

namespace Menu
{
    public class NewsListController : SubMenuController
    {
        protected ScrollParam listParam;

        public UIScrollView scrollView;
        public UIAdaptiveGrid adGrid;
        public GameObject listIcon;

        public Util.AnimationDriver dialogDriver;

        public Data.News newsList;

        protected bool isDisplayed;

        protected Table.AchieveTable currentItem;

        protected override void Awake()
        {
            base.Awake();
            if (dialogDriver != null)
            {
                // When the dialog's "Close" animation event fires, the dialog is hidden and
                // currentItem is cleared.
                dialogDriver.OnAnimationEvent += (string eventName) =>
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
            Clear();

            if (newsList != null)
            {
                RebuildUI();
            }
            else
            {
                // The network is used only while nothing is cached; after a successful fetch,
                // later Init calls rebuild from newsList directly.
                GetNews();
            }

            if (dialogDriver != null)
            {
                dialogDriver.gameObject.SetActive(false);
            }
        }

        protected void Clear()
        {
            adGrid.Clear();
            isDisplayed = true;
        }

        void Update()
        {
            // Records the grid's scroll value every frame so RebuildUI can restore it on the next
            // Init.
            if (isDisplayed)
            {
                listParam.scrollValue = adGrid.GetScrollValue();
            }
        }

        public void RebuildUI()
        {
            Clear();
            adGrid.initAction = (go, obj) =>
            {
                // データ
                NewsData news = obj as NewsData;
                if (news == null) return;

                // アイコンコントローラ
                ListNewsIconController ic = go.GetComponent<ListNewsIconController>();
                if (ic == null) return;

                ic.NewsInfo = news;
                ic.OnClick = (ListNewsIconController sender) => { menuController.ShowNewsDialog(sender.NewsInfo); };
                ic.Reload();
            };

            adGrid.CellObjects = newsList.items.ToArray();

            scrollView.ResetPosition();

            if (listParam.scrollValue > 0.0f)
            {
                adGrid.SetScrollValue(listParam.scrollValue);
            }
            isDisplayed = true;
        }

        public void GetNews()
        {
            menuController.ShowUIGuard(true);

            // Assigning onEnd replaces any previous handler. On success the response is read into
            // a new UserLoginData and its News is cached. On failure newsList stays null, so the
            // next Init fetches again.
            Network.News.Instance.onEnd = (Network.NetworkController<Network.News> sender) =>
            {
                menuController.ShowUIGuard(false);
                if (Network.News.Status == Network.NetworkStatus.Succeeded)
                {

                    UserLoginData data = new UserLoginData(null,null);
                    AwsJsonSerializer.Serialize(sender.result, data);
                    newsList = data.News;
                    RebuildUI();
                }
                else
                {
                    menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_NewsList_Failed"));
                }
            };

            Network.News.Request(menuController.UserData);
        }
    }
}
