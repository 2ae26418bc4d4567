/*
 * Builds a seven-day login bonus board and steps a scripted demo through its reveal. Init clears
 * the icon root, starts the login bonus story and hands ChangeTimeDeltaFlag to
 * StoryPlayer.DemoCallAction. It then reads seven table rows and creates one gold, crystal or
 * friend point icon per row, marking past days as stamped and passing today's and the next day's
 * bonus text to the story. The story callback sets stateName and starts a timer. Update runs
 * Animation on that name each frame, resuming the story when a timed step finishes, until "end"
 * closes the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using Data;
using Demo;

namespace Menu
{
    public class LoginBonusController : SubMenuController
    {
        protected Dictionary<string, StoryStage> stageDict = new Dictionary<string, StoryStage>();
        protected static string PathDemoResource = "Demo/";
        protected static string StagePathFormat = PathDemoResource + "Stages/{0}.prefab";

        // Animation Control
        //--------------------------------------------------
        #region UI

        public void OnAnimAction(string str)
        {
            Common.Debug.Log(str);
        }
        #endregion

        #region Animation

        private enum AnimState
        {
            State1,
            State2,
            State3,
            StateInterval1,
            StateInterval2,
            StateInterval3,
            StateInterval4,
            StateMax,
        };

        #endregion

        //--------------------------------------------------


        private const int SPACE = 141;

        public UILabel loginLabel;
        public GameObject IconRoot;
        public GameObject FriendPointObj;
        public GameObject GoldObj;
        public GameObject CrystalObj;


        public LoginParam loginParam = null;

        /// <summary>
        /// Progress of the current timed step. A step ends once this reaches 1.0, so setting it to
        /// 1.0 makes the running step finish on the next frame.
        /// </summary>
        private float timeCount;
        /// <summary>
        /// While false, GetTimeDeltaTime returns zero and timeCount holds still.
        /// ChangeTimeDeltaFlag sets it, and a finished step clears it.
        /// </summary>
        private bool timeDeltaFlag;

        /// <summary>
        /// The case Animation runs every frame. It stays set after a step finishes, but that step
        /// cannot finish again until the timer is restarted or timeCount is pushed to 1.0.
        /// </summary>
        private string stateName;

        /// <summary>
        /// Created icons in creation order; AnimStart picks one of them at random.
        /// </summary>
        private List<GameObject> testBonusList;

        // Compensatory variable
        private GameObject todayStamp;

        /// <summary>
        /// Snapshot of one board icon: its texture, its position (savePos copies localPos) and its
        /// display text. loginNum is the zero-based slot for today's bonus but the day number 1 to
        /// 7 for the next bonus.
        /// </summary>
        public class LoginBonusInfo
        {
            public UITexture BonusIcon;
            public Vector3 localPos;
            public Vector3 savePos;
            public int loginNum;
            public string loginBonus;
        }
        private LoginBonusInfo todaysBonus;

        /// <summary>
        /// Set the first time State2 runs and reset only by Init.
        /// </summary>
        private bool onceNextFlag;
        private LoginBonusInfo nextBonus;

        public override void Init(SubMenuParam param)
        {
            // Destroy only takes effect at the end of the frame, so DetachChildren below also
            // takes the old icons out of IconRoot at once, before new icons are added to it.
            foreach (Transform child in IconRoot.transform)
            {
                Destroy(child.gameObject);
            }
            IconRoot.transform.DetachChildren();

            // Null when param is not a LoginParam. The story still starts below, but no icons are
            // built.
            loginParam = param as LoginParam;

            timeCount = 0.0f;
            timeDeltaFlag = false;

            stateName = string.Empty;

            onceNextFlag = false;

            todaysBonus = new LoginBonusInfo();
            nextBonus = new LoginBonusInfo();


            loginLabel.text = string.Empty;
            testBonusList = new List<GameObject>();

            #region CreateBonusButton

            {
                const string LoginBonysStory = "loginBonusDemo"; // LoginBonusStory.
                StoryPlayer.PlayWithScript(LoginBonysStory, "LoginParme");
                // Every string the story sends back through this callback becomes stateName and
                // starts or ends a timed step.
                StoryPlayer.DemoCallAction(ChangeTimeDeltaFlag);


                todayStamp = null;
                if (loginParam != null)
                {
                    List<Table.LoginBonusTable> loginBonuses = new List<Table.LoginBonusTable>();
                    // Reads days 1 through 7 of the table keyed "W01" in day order, so icons are
                    // laid out in day order.
                    for (int i = 1; i < 8; i++)
                    {
                        loginBonuses.Add(Table.TableManager.GetLoginBonusTable("W01", i.ToString()));
                    }

                    // Counts only rows that produced an icon. It drives each icon's grid slot and
                    // today's loginNum.
                    int iconCount = 0;
                    
                    foreach (var result in loginBonuses)
                    {
                        // For example "(Gold: 500)" becomes ["Gold", "500"], so present[1] is the
                        // amount.
                        string[] present = ParsePresent(result.Presents);

                        string loginBonus = string.Empty;
                        string stamp = string.Empty;

                        GameObject bonusObj = null;

                        if (present != null)
                        {
                            if (present[0] == "Gold")
                            {
                                present[0] = present[0].Replace("Gold", " G");
                                // Gold uses the same text, for example "500G", as both the bonus
                                // description and the stamp label.
                                loginBonus = present[1] + "G";
                                stamp = loginBonus;
                                bonusObj = LoginBonusObjCreate(GoldObj, loginBonus);
                            }
                            else if (present[0] == "Crystal")
                            {
                                present[0] = present[0].Replace("Crystal", Common.LocalizeManager.GetLocalizeString("SysMsg_LoginBonus_Crystal"));
                                // Crystal text comes from a localized format filled with the
                                // localized name and the amount, while the stamp only shows "x"
                                // plus the amount.
                                loginBonus = string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_LoginBonus_CrystalNum"), present[0], present[1]);
                                stamp = "x" + present[1];
                                bonusObj = LoginBonusObjCreate(CrystalObj, loginBonus);
                            }
                            else if (present[0] == "FP")
                            {
                                present[0] = present[0].Replace("FP", Common.LocalizeManager.GetLocalizeString("SysMsg_LoginBonus_FP"));
                                loginBonus = present[1] + "FP";
                                stamp = loginBonus;
                                bonusObj = LoginBonusObjCreate(FriendPointObj, loginBonus);
                            }
                        }

                        // A row whose kind is not Gold, Crystal or FP makes no icon and takes no
                        // grid slot.
                        if (bonusObj != null)
                        {
                            testBonusList.Add(bonusObj);

                            ListLoginBonusController iconBonus = bonusObj.GetComponent<ListLoginBonusController>();
                            // Days before the user's login count show their stamp already in
                            // place: the Animator is stopped and the scale is set to one so it
                            // sits at full size. Today and later days start with the stamp hidden.
                            if (result.LoginCount < loginParam.loginBonusParam.LoginCount)
                            {
                                iconBonus.Stamp.SetActive(true);
                                Animator scale = iconBonus.Stamp.GetComponent<Animator>();
                                scale.Stop();
                                iconBonus.Stamp.transform.localScale = Vector3.one;
                            }
                            else
                            {
                                iconBonus.Stamp.SetActive(false);
                            }
                            iconBonus.Desc.text = stamp;

                            Vector3 iconPos = Vector3.zero;
                            // Four icons go in the first row and the rest in a second row shifted
                            // by half of SPACE. Slots 0 to 3 get x 0, 141, 282 and 423 with y 0.
                            // Slots 4 to 6 get x 70.5, 211.5 and 352.5, and integer division gives
                            // y -167.
                            if (iconCount < 4)
                            {
                                iconPos.x = (iconCount % 4) * SPACE;
                            }
                            else
                            {
                                iconPos.x = (iconCount % 4) * SPACE + 70.5f;
                            }

                            iconPos.y = -(iconCount / 4) * 167;


                            bonusObj.transform.localPosition = iconPos;

                            // Today's stamp stays hidden here; it is kept so the "interval2" step
                            // can show it.
                            if (result.LoginCount == loginParam.loginBonusParam.LoginCount)
                            {
                                todaysBonus.BonusIcon = bonusObj.GetComponent<UITexture>();
                                todaysBonus.localPos = bonusObj.transform.localPosition;
                                todaysBonus.savePos = todaysBonus.localPos;
                                todaysBonus.loginNum = iconCount;
                                todaysBonus.loginBonus = loginBonus;

                                StoryPlayer.Instance.SetVarString("today", todaysBonus.loginBonus);

                                todayStamp = iconBonus.Stamp;
                            }

                            // The next day wraps after day 7. A login count of 3 gives 4, and a
                            // login count of 7 gives 1.
                            var endCount = loginParam.loginBonusParam.LoginCount % 7 + 1;
                            if (endCount == result.LoginCount)
                            {
                                nextBonus.BonusIcon = bonusObj.GetComponent<UITexture>();
                                nextBonus.localPos = bonusObj.transform.localPosition;
                                nextBonus.savePos = nextBonus.localPos;
                                nextBonus.loginBonus = loginBonus;
                                StoryPlayer.Instance.SetVarString("tomorrow", nextBonus.loginBonus);
                                nextBonus.loginNum = endCount;
                            }

                            ListLoginBonusController iconController = bonusObj.GetComponent<ListLoginBonusController>();
                            // Icons stay frozen until AnimStart picks one and sets its speed back
                            // to 1.
                            iconController.AnimSpeed(0.0f);
                            iconCount++;
                        }
                    }
                }
            }

            #endregion

        }

        /// <summary>
        /// Strips parentheses, spaces and line breaks, then splits on ':'. An input with no ':'
        /// gives a one-element array, which matches none of the caller's kinds, so no icon is made.
        /// </summary>
        protected string[] ParsePresent(string inPresent)
        {
            inPresent = inPresent.Replace("(", string.Empty)
                                .Replace(")", string.Empty)
                                .Replace(" ", string.Empty)
                                .Replace("\n", string.Empty)
                                .Replace("\r", string.Empty);
            string[] loginBannus = inPresent.Split(':');

            if (loginBannus.Length >= 1)
            {
                return loginBannus;
            }
            return null;
        }

        /// <summary>
        /// Instantiates the prefab as a child of IconRoot and blanks its description; the caller
        /// fills Desc after placing it.
        /// </summary>
        protected GameObject LoginBonusObjCreate(GameObject inLoginObj, string inPresent)
        {
            GameObject loginBonus = NGUITools.AddChild(IconRoot, inLoginObj);
            ListLoginBonusController bonusIcon = loginBonus.GetComponent<ListLoginBonusController>();
            bonusIcon.Desc.text = string.Empty;

            return loginBonus;
        }

        public void Update()
        {
            Animation(stateName);
        }

        /// <summary>
        /// "interval" waits about two seconds, because speed 0.5 halves the gain. "state1" and
        /// "state2" wait about one second, and "interval2" waits about one second while showing
        /// today's stamp on each frame it does not finish. Each case resumes the story when its
        /// wait ends.
        /// </summary>
        protected void Animation(string inStr = "")
        {
            switch (inStr)
            {
                case "interval":
                    if (Interval(0.5f))
                    {
                        StoryPlayer.DemoResume();
                    }
                    break;
                case "state1":
                    if (State1())
                    {
                        StoryPlayer.DemoResume();
                    }
                    break;
                case "interval2":
                    if (Interval(1.0f))
                    {
                        StoryPlayer.DemoResume();
                    }
                    else
                    {
                        TodaysStampScale();
                    }
                    break;

                case "state2":
                    // Today's stamp is used here without a null check, so this case expects a row
                    // to have matched today's login count.
                    todayStamp.transform.localScale = Vector3.one;
                    if (State2())
                    {
                        StoryPlayer.DemoResume();
                    }
                    break;
                case "end":
                    // Runs once: stateName is cleared below, so the next frame matches no case.
                    // OnEndLoginBonus runs when the story reports its end.
                    menuController.PopPanel();
                    StoryPlayer.DemoResume();
                    StoryPlayer.DemoEndAction(() => 
                        {
                            menuController.OnEndLoginBonus();
                        });
                    stateName = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// timeCount gains deltaTime times speedOfTime only while the flag is set. With speed 0.5
        /// it reaches 1.0 after about two seconds. On the following frame it resets to zero, pauses
        /// the timer and returns true once.
        /// </summary>
        protected bool Interval(float speedOfTime = 1.0f)
        {
            if (timeCount >= 1.0f)
            {
                timeCount = 0.0f;
                timeDeltaFlag = false;
                return true;
            }
            else
            {
                timeCount += GetTimeDeltaTime() * speedOfTime;
            }
            return false;
        }

        /// <summary>
        /// Same timing as Interval at the default speed.
        /// </summary>
        protected bool State1(float speedOfTime = 1.0f)
        {
            if (timeCount >= 1.0f)
            {
                timeCount = 0.0f;
                timeDeltaFlag = false;
                return true;
            }
            else
            {
                timeCount += GetTimeDeltaTime() * speedOfTime;
            }
            return false;
        }

        protected void TodaysStampScale()
        {
            if (todayStamp != null)
            {
                todayStamp.SetActive(true);
            }
        }

        /// <summary>
        /// Same timer as Interval, but it also sets onceNextFlag on its first call.
        /// </summary>
        protected bool State2(float speedOfTime = 1.0f)
        {
            if (!onceNextFlag)
            {
                onceNextFlag = true;
            }

            if (timeCount >= 1.0f)
            {
                timeCount = 0.0f;
                timeDeltaFlag = false;
                return true;
            }
            else
            {
                timeCount += GetTimeDeltaTime() * speedOfTime;
            }
            return false;
        }

        #region Message System

        /// <summary>
        /// Returning zero while paused keeps timeCount frozen between story steps.
        /// </summary>
        private float GetTimeDeltaTime()
        {
            if (timeDeltaFlag)
            {
                return Time.deltaTime;
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// If no step is running, this starts the timer from zero for the new state. If one is
        /// running, timeCount jumps to 1.0, so the new state finishes on the next frame and the
        /// story resumes immediately.
        /// </summary>
        public void ChangeTimeDeltaFlag(string inStr)
        {
            stateName = inStr;
            if (!timeDeltaFlag)
            {
                timeDeltaFlag = true;
                timeCount = 0.0f;
            }
            else
            {
                timeCount = 1.0f;
            }
        }

        /// <summary>
        /// タップ
        /// </summary>
        public void TapAction()
        {
            // Forces whichever step stateName names to finish on the next Update, even while the
            // timer is paused.
            timeCount = 1.0f;
        }

        /// <summary>
        /// Only pops the panel; it does not resume the story.
        /// </summary>
        public void SkipButton()
        {
            menuController.PopPanel();
        }
        #endregion


        /// <summary>
        /// Random.Range with int arguments excludes the maximum, giving an index from 0 to Count -
        /// 1. The chosen icon is initialized with this controller and its animation restarts at
        /// normal speed.
        /// </summary>
        public void AnimStart()
        {
            int num = Random.Range(0, testBonusList.Count);
            if (num == testBonusList.Count)
            {
                num--;
            }

            ListLoginBonusController clController = testBonusList[num].GetComponent<ListLoginBonusController>();
            clController.Init(this);
            clController.AnimSpeed(1.0f);
        }
    }
}
