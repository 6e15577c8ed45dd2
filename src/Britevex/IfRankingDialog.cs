/*
 * Runs a three-tab ranking dialog with a global ranking list, a friend ranking list and a league
 * page with promotion rewards, plus a shared "MyRank" header. Awake wires the buttons and builds a
 * fixed pool of row slots for each list from the rows already in the scene hierarchy. OnShow fills
 * the header, league page and lists and starts an hourly countdown. Selecting a user tab starts a
 * load and shows a spinner; game events registered in OnEnable then set that tab's LoadState and
 * redraw it. Scrolling recycles the pooled rows by moving them and marking them dirty, and Update
 * redraws dirty rows on the next frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfRankingDialog : UiDialog
    {
        /// <summary>
        /// Sprites swapped onto each tab button by ActiveTabPage: the selected tab gets
        /// TabButtonSelect and every other tab gets TabButtonUnselect.
        /// </summary>
        public Sprite TabButtonSelect;
        public Sprite TabButtonUnselect;

        /// <summary>
        /// Heights applied to each tab button's RectTransform in ActiveTabPage, so the selected tab
        /// can stand at a different height from the rest; the button widths are kept.
        /// </summary>
        public float TabButtonSelectHeight;
        public float TabButtonUnselectHeight;

        /// <summary>
        /// Background color for the row whose user id equals FacebookHelper.MyId, in both user
        /// lists; every other row gets back the BgColor captured from its prefab.
        /// </summary>
        public Color SlotSelectedColor;

        /// <summary>
        /// Cached references for one tab: the page root, its button and button image, and the
        /// content that is active only while that tab is selected.
        /// </summary>
        private class TabPage
        {
            public GameObject Go;
            public Button Button;
            public Image ButtonImage;
            public GameObject Content;
        }

        /// <summary>
        /// UI references for one league row on the league tab, found by fixed child names in Awake
        /// and updated by RefreshLeague.
        /// </summary>
        private class LeaguePageSlot
        {
            public GameObject Tag;
            public GameObject RewardCheck;
            public GameObject RewardButton;
            public TextLocalizer Asset;
            public TextLocalizer RewardGem;
            public TextLocalizer RewardButtonGem;
        }

        private enum UserType
        {
            Friend,
            Global
        }

        /// <summary>
        /// One pooled row in a scrolling user list. The pool can hold fewer rows than the data, so
        /// each slot is moved and redrawn as the list scrolls.
        /// </summary>
        private class UserPageSlot
        {
            /// <summary>
            /// Index into the data list (the friend list or the merged ranking list) that this slot
            /// currently shows, not the slot's position in the pool; it also sets the slot's
            /// vertical position as -(Idx * slot height).
            /// </summary>
            public int Idx;
            /// <summary>
            /// Set by ReusePageSlot when the slot is moved to a new Idx; Update clears it and
            /// redraws the slot.
            /// </summary>
            public bool IsDirty;
            public RectTransform RectTransform;
            /// <summary>
            /// Last user drawn into the slot; it starts out null, which is why RefreshProfileImage
            /// checks for null before comparing ids.
            /// </summary>
            public User User;

            public Image Bg;
            /// <summary>
            /// Prefab background color read in Awake, restored for rows that are not the player's
            /// own.
            /// </summary>
            public Color BgColor;
            public GameObject Content;
            public GameObject Top;
            public Image RankImage;
            public TextLocalizer Rank;
            public TextLocalizer DeltaRank;
            public Image Profile;
            public Image FlagImage;
            public TextLocalizer Name;
            public TextLocalizer AssetMoney;
            public GameObject Dot;
        }

        /// <summary>
        /// Per-list load progress that RefreshUserList turns into the Disconnect panel (None), the
        /// spinner (Loading) or the filled list (Loaded).
        /// </summary>
        private enum LoadState
        {
            None,
            Loading,
            Loaded
        }

        /// <summary>
        /// True only when all three checks pass; it picks the header layout in RefreshMyRank and
        /// the status text in RefreshConnectState.
        /// </summary>
        private bool isConnected
        {
            get { return G.Ac.AvailableInternet() && G.Fm.IsConnected && G.MainContext.IsConnectFacebook; }
        }

        /// <summary>
        /// Filled in Awake in the child order of TabControl/Pages, so the three index constants
        /// below must match that order. ActiveTabPage later reorders those children with
        /// SetAsLastSibling, but this list keeps the order from Awake.
        /// </summary>
        private List<TabPage> tabPageList = new List<TabPage>();
        
        /// <summary>
        /// One entry per League.T value except Invalid.
        /// </summary>
        private Dictionary<League.T, LeaguePageSlot> leaguePageSlotTable = new Dictionary<League.T, LeaguePageSlot>();

        /// <summary>
        /// Holds the pooled slot list of each user tab. These are the same list objects
        /// ReusePageSlot reorders, so after scrolling, element 0 is the slot with the lowest Idx.
        /// </summary>
        private Dictionary<UserType, List<UserPageSlot>> userPageSlotDic = new Dictionary<UserType, List<UserPageSlot>>();

        private LoadState friendUserLoadState;
        private LoadState globalUserLoadState;

        private RectTransform friendUserList;
        private RectTransform friendUserListContent;

        private RectTransform globalUserList;
        private RectTransform globalUserListContent;
        
        /// <summary>
        /// Positions in tabPageList, not ids stored in the scene.
        /// </summary>
        private const int globalUserTapIndex = 0;
        private const int friendUserTapIndex = 1;
        private const int leagueTapIndex = 2;

        /// <summary>
        /// Index of the selected tab, written only in ActiveTabPage; RefreshMyRank reads it to
        /// choose between the global and the friend rank.
        /// </summary>
        private int currentTapIndex;

        /// <summary>
        /// Finds each UI piece by path, so a renamed or missing child makes Find return null and
        /// the GetComponent call after it throws. The three braced blocks set up the global tab,
        /// the friend tab and the league tab; the first two do the same steps, differing only in
        /// the list fields and scroll handler they use.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnClickCloseButton);

            var tabControl = transform.Find("TabControl");

            foreach (Transform page in tabControl.Find("Pages"))
            {
                // Kept in a local so each tab button's listener activates its own page.
                var tabPage = page.gameObject;
                var button = page.Find("TabButton").GetComponent<Button>();
                var buttonImage = page.Find("TabButton").GetComponent<Image>();
                var content = page.Find("Content").gameObject;

                tabPageList.Add(new TabPage()
                {
                    Go = tabPage,
                    Button = button,
                    ButtonImage = buttonImage,
                    Content = content
                });

                button.onClick.AddListener(() => OnClickTabButton(tabPage));
            }

            // Wraps one row of a list's content; idx is the row's starting data index, taken from
            // the order of the content's children, so the first row starts on entry 0.
            Func<int, Transform, UserPageSlot> newUserPageSlot = (idx, slot) =>
                new UserPageSlot()
                {
                    Idx = idx,
                    RectTransform = slot.GetComponent<RectTransform>(),
                    Bg = slot.Find("Bg").GetComponent<Image>(),
                    BgColor = slot.Find("Bg").GetComponent<Image>().color,
                    Content = slot.Find("Content").gameObject,
                    Top = slot.Find("Content/Top").gameObject,
                    RankImage = slot.Find("Content/RankImage").GetComponent<Image>(),
                    Rank = slot.Find("Content/Rank").GetComponent<TextLocalizer>(),
                    DeltaRank = slot.Find("Content/DeltaRank").GetComponent<TextLocalizer>(),
                    Profile = slot.Find("Content/ProfileImage").GetComponent<Image>(),
                    FlagImage = slot.Find("Content/FlagImage").GetComponent<Image>(),
                    Name = slot.Find("Content/Name").GetComponent<TextLocalizer>(),
                    AssetMoney = slot.Find("Content/AssetMoney/Text").GetComponent<TextLocalizer>(),
                    Dot = slot.Find("Dot").gameObject
                };

            {
                var globalUserTab = tabPageList[globalUserTapIndex].Content;

                var globalUserInviteButton =
                    globalUserTab.transform.Find("Connect/InviteButton").GetComponent<Button>();
                globalUserInviteButton.onClick.AddListener(() => OnClickInviteButton());

                var globalUserDisconnectButton =
                    globalUserTab.transform.Find("Connect/DisconnectButton").GetComponent<Button>();
                globalUserDisconnectButton.onClick.AddListener(() => OnClickDisconnectButton());

                var globalUserCountryButton =
                    globalUserTab.transform.Find("Connect/CountryButton").GetComponent<Button>();
                globalUserCountryButton.onClick.AddListener(() => OnClickCountryButton());

                var globalUserConnectButton =
                    globalUserTab.transform.Find("Disconnect/ConnectButton").GetComponent<Button>();
                globalUserConnectButton.onClick.AddListener(() => OnClickConnectButton());

                // globalUserList is the viewport-sized list rect and globalUserListContent the
                // scrolled content inside it; ReusePageSlot uses the difference of their heights
                // as the scrollable range.
                globalUserList =
                    globalUserTab.transform.Find("Connect/SlotList").GetComponent<RectTransform>();
                globalUserListContent =
                    globalUserTab.transform.Find("Connect/SlotList/ViewPort/Content").GetComponent<RectTransform>();

                var globalUserSlotList = new List<UserPageSlot>();

                // Every child under the content at this point becomes a pooled slot; further rows
                // are covered by recycling these, not by creating new ones.
                foreach (Transform s in globalUserListContent.transform)
                {
                    globalUserSlotList.Add(newUserPageSlot(globalUserSlotList.Count, s));
                }

                userPageSlotDic.Add(UserType.Global, globalUserSlotList);

                var globalUserScrollBar =
                    globalUserTab.transform.Find("Connect/SlotList/Scrollbar").GetComponent<Scrollbar>();
                // Scroll changes drive row recycling; the lambda holds the same list object that
                // is stored in userPageSlotDic.
                globalUserScrollBar.onValueChanged.AddListener(
                    (float value) => OnBuildGlobalUserPageSlots(value, globalUserSlotList));
            }

            {
                // Same setup as the global block, bound to the friend fields and
                // OnBuildFriendUserPageSlots.
                var friendUserTab = tabPageList[friendUserTapIndex].Content;

                var friendUserInviteButton =
                    friendUserTab.transform.Find("Connect/InviteButton").GetComponent<Button>();
                friendUserInviteButton.onClick.AddListener(() => OnClickInviteButton());

                var friendUserDisconnectButton =
                    friendUserTab.transform.Find("Connect/DisconnectButton").GetComponent<Button>();
                friendUserDisconnectButton.onClick.AddListener(() => OnClickDisconnectButton());

                var friendUserCountryButton =
                    friendUserTab.transform.Find("Connect/CountryButton").GetComponent<Button>();
                friendUserCountryButton.onClick.AddListener(() => OnClickCountryButton());

                var friendUserConnectButton =
                    friendUserTab.transform.Find("Disconnect/ConnectButton").GetComponent<Button>();
                friendUserConnectButton.onClick.AddListener(() => OnClickConnectButton());

                friendUserList =
                    friendUserTab.transform.Find("Connect/SlotList").GetComponent<RectTransform>();
                friendUserListContent =
                    friendUserTab.transform.Find("Connect/SlotList/ViewPort/Content").GetComponent<RectTransform>();

                var friendUserSlotList = new List<UserPageSlot>();

                foreach (Transform s in friendUserListContent.transform)
                {
                    friendUserSlotList.Add(newUserPageSlot(friendUserSlotList.Count, s));
                }

                userPageSlotDic.Add(UserType.Friend, friendUserSlotList);

                var friendUserScrollBar =
                    friendUserTab.transform.Find("Connect/SlotList/Scrollbar").GetComponent<Scrollbar>();
                friendUserScrollBar.onValueChanged.AddListener(
                    (value) => OnBuildFriendUserPageSlots(value, friendUserSlotList));
            }

            {
                // Each league row is found by a child named exactly as the enum value's ToString
                // result.
                var leagueTab = tabPageList[leagueTapIndex].Content;
                foreach (League.T league in Enum.GetValues(typeof (League.T)))
                {
                    if (league == League.T.Invalid)
                        continue;

                    var slot = leagueTab.transform.Find(league.ToString()).gameObject;

                    leaguePageSlotTable.Add(league, new LeaguePageSlot()
                    {
                        Tag = slot.transform.Find("Tag").gameObject,
                        RewardCheck = slot.transform.Find("RewardCheck").gameObject,
                        RewardButton = slot.transform.Find("RewardButton").gameObject,
                        Asset = slot.transform.Find("Asset/Text").GetComponent<TextLocalizer>(),
                        RewardGem = slot.transform.Find("Reward/Gem").GetComponent<TextLocalizer>(),
                        RewardButtonGem = slot.transform.Find("RewardButton/Gem").GetComponent<TextLocalizer>(),
                    });

                    // The claim handler is bound per league, so OnClickRewardButton knows which
                    // league's reward to pay.
                    leaguePageSlotTable[league].RewardButton.GetComponent<Button>().onClick.AddListener(
                        () => OnClickRewardButton(league));
                }
            }
            
            // Selecting the global tab here sets the initial tab visuals, its load state and
            // currentTapIndex before the dialog is first shown.
            ActiveTabPage(globalUserTapIndex);
        }

        /// <summary>
        /// Redraws the slots that ReusePageSlot marked dirty, at most once per slot per frame. The
        /// refresh calls do not reorder the lists, so indexing through them while redrawing stays
        /// in step.
        /// </summary>
        void Update()
        {
            for (var i = 0; i < userPageSlotDic[UserType.Friend].Count; i++)
            {
                var slot = userPageSlotDic[UserType.Friend][i];
                if (slot.IsDirty)
                {
                    slot.IsDirty = false;
                    RefreshFriendUser(slot);
                }
            }

            for (var i = 0; i < userPageSlotDic[UserType.Global].Count; i++)
            {
                var slot = userPageSlotDic[UserType.Global][i];
                if (slot.IsDirty)
                {
                    slot.IsDirty = false;
                    RefreshGlobalUser(slot);
                }
            }
        }

        /// <summary>
        /// Handlers are added while the dialog is enabled and removed in OnDisable with the same
        /// delegates, so load events that arrive while it is disabled are not handled by this
        /// dialog.
        /// </summary>
        void OnEnable()
        {
            G.GameEventSystem.RegisterHandler(typeof (GeMyNameLoaded), OnGeMyNameLoaded);
            G.GameEventSystem.RegisterHandler(typeof (GeFriendScoreLoaded), OnGeFriendScoreLoaded);
            G.GameEventSystem.RegisterHandler(typeof (GeProfilePhotoLoaded), OnGeProfilePhotoLoaded);
            G.GameEventSystem.RegisterHandler(typeof (GeRankingContextLoaded), OnGeRankingContextLoaded);
        }

        void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof (GeMyNameLoaded), OnGeMyNameLoaded);
            G.GameEventSystem.UnregisterHandler(typeof (GeFriendScoreLoaded), OnGeFriendScoreLoaded);
            G.GameEventSystem.UnregisterHandler(typeof (GeProfilePhotoLoaded), OnGeProfilePhotoLoaded);
            G.GameEventSystem.UnregisterHandler(typeof (GeRankingContextLoaded), OnGeRankingContextLoaded);
        }

        /// <summary>
        /// When connected, requests fresh stats and score first. The refreshes below draw the data
        /// already held, and the event handlers redraw when loads finish. The countdown coroutine
        /// runs until OnHide stops it.
        /// </summary>
        public override void OnShow(object param)
        {
            if (FacebookHelper.IsConnected)
            {
                G.Rm.TryUpdateUserStat();
                FacebookHelper.TryUpdateMyScore();

                // Shown on every open while FacebookHelper.IsNotMatchFacebookId holds, after the
                // update requests have been sent.
                if (FacebookHelper.IsNotMatchFacebookId)
                {
                    IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(IsNotMatchFacebookId)", "#sb(OK)", null);
                }
            }

            RefreshLeague();
            RefreshMyRank();
            RefreshFriendUserList();
            RefreshConnectState();
            RefreshNationalFlagImage();

            StartCoroutine(RefreshUpdateTime());
        }

        public override void OnHide()
        {
            // Stops the RefreshUpdateTime loop, which has no exit of its own; the next OnShow
            // starts a new one.
            StopAllCoroutines();
        }

        private void OnClickTabButton(GameObject tabPageGo)
        {
            ActiveTabPage(tabPageGo);
        }

        private void OnClickCloseButton()
        {
            this.Hide();
        }

        /// <summary>
        /// Pays first and then redraws, so the league row switches from the claim button to
        /// whatever state GetLeaguePromotionRewardState now returns.
        /// </summary>
        private void OnClickRewardButton(League.T league)
        {
            G.MainContext.PayLeaguePromotionReward(league);
            RefreshLeague();
        }

        private void OnClickInviteButton()
        {
            FacebookHelper.TryInviteFriends();
        }

        /// <summary>
        /// The header flag is redrawn when the country dialog is hidden, since the country code may
        /// have changed there. If no dialog handle is returned, nothing is hooked.
        /// </summary>
        private void OnClickCountryButton()
        {
            var dialog = G.UiManager.ShowModalPrefabByName(
                "CountryDialog", UiManager.ModalOption.BlackCurtain);
            if (dialog != null)
            {
                dialog.Hidden += (_, __) => RefreshNationalFlagImage();
            }
        }

        /// <summary>
        /// On a successful connect the current tab is selected again, which reruns ActiveTabPage's
        /// load logic for that tab; no failure callback is given.
        /// </summary>
        private void OnClickConnectButton()
        {
            var onConnectAction = UiDialogAction.Create(this, null, () =>
            {
                ActiveTabPage(currentTapIndex);

                if (FacebookHelper.IsNotMatchFacebookId)
                {
                    IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(IsNotMatchFacebookId)", "#sb(OK)", null);
                }
            });

            FacebookHelper.TryConnect(() => { onConnectAction.Call(); }, null);
        }

        /// <summary>
        /// Selecting the current tab again after disconnecting sends a user tab back to the None
        /// state once IsConnectFacebook is false.
        /// </summary>
        private void OnClickDisconnectButton()
        {
            var onDisconnectAction = UiDialogAction.Create(this, null, () =>
            {
                ActiveTabPage(currentTapIndex);
            });

            FacebookHelper.TryDisconnect(() => { onDisconnectAction.Call(); }, null);
        }

        /// <summary>
        /// Scroll handlers for the two lists; they differ only in the content and viewport rects
        /// passed on.
        /// </summary>
        private void OnBuildFriendUserPageSlots(float value, List<UserPageSlot> userSlotList)
        {
            ReusePageSlot(userSlotList, friendUserListContent, friendUserList, value,
                (slot) => { RefreshFriendUser(slot); });
        }

        private void OnBuildGlobalUserPageSlots(float value, List<UserPageSlot> userSlotList)
        {
            ReusePageSlot(userSlotList, globalUserListContent, globalUserList, value,
                (slot) => { RefreshGlobalUser(slot); });
        }

        /// <summary>
        /// Moves pooled slots so they cover the rows around the visible window, keeping one spare
        /// row above the first visible one. Moved slots are only marked dirty; Update redraws them.
        /// The method needs at least one slot and a nonzero slot height.
        /// </summary>
        private void ReusePageSlot(List<UserPageSlot> slotList, RectTransform userListContent, RectTransform userList, float scrollValue, Action<UserPageSlot> refreshCallback)
        {
            var slotHeight = slotList[0].RectTransform.sizeDelta.y;
            // A scroll value of 1 is the top of the list, so (1 - value) times the scrollable
            // height is the distance scrolled down. Example: slot height 100, content 5000,
            // viewport 500 and value 0.5 give viewTop 2250, viewTopIdx 22 and 50 rows in total.
            var viewTop = (userListContent.sizeDelta.y - userList.sizeDelta.y)*(1f - scrollValue);
            var viewTopIdx = Mathf.FloorToInt(viewTop/slotHeight);
            var slotTotalCount = Mathf.RoundToInt(userListContent.sizeDelta.y/slotHeight);

            // scroll to top
            while (viewTopIdx - slotList[0].Idx > 1)
            {
                // While the first slot sits more than one row above viewTopIdx, the first slot is
                // moved to just after the last. With slots 0–7 and viewTopIdx 22 this repeats
                // until the slots hold 21–28.
                var top = slotList[0];
                var bottom = slotList[slotList.Count - 1];
                // Stops at the end of the data so no slot gets an Idx past slotTotalCount - 1;
                // with 50 rows the last slot stops at 49.
                if (bottom.Idx >= slotTotalCount - 1)
                {
                    break;
                }

                // re position upper bottom
                slotList.RemoveAt(0);
                top.Idx = bottom.Idx + 1;
                top.IsDirty = true;
                // Rows hang downward from the content's top, so y is negative; Idx 29 with height
                // 100 sits at -2900.
                top.RectTransform.anchoredPosition = new Vector3(0f, -(top.Idx*slotHeight));
                slotList.Add(top);
            }

            // scroll to bottom
            while (viewTopIdx - slotList[0].Idx < 1)
            {
                // Opposite direction: while the first slot is at or below viewTopIdx, the last
                // slot is moved in front of it. With slots 21–28 and viewTopIdx 10 this repeats
                // until the slots hold 9–16.
                var top = slotList[0];
                var bottom = slotList[slotList.Count - 1];
                // Stops at row 0 so no slot gets a negative Idx.
                if (top.Idx <= 0)
                {
                    break;
                }

                // re position below bottom
                slotList.Remove(bottom);
                bottom.Idx = top.Idx - 1;
                bottom.IsDirty = true;
                bottom.RectTransform.anchoredPosition = new Vector3(0f, -(bottom.Idx*slotHeight));
                slotList.Insert(0, bottom);
            }
        }

        private void OnGeMyNameLoaded(GameEvent arg)
        {
            RefreshMyRank();
        }

        private void OnGeFriendScoreLoaded(GameEvent arg)
        {
            var param = arg as GeFriendScoreLoaded;
            // A failed load goes back to None, so the tab shows the connect button again instead
            // of the spinner.
            friendUserLoadState = param.IsSuccess ? LoadState.Loaded : LoadState.None;

            RefreshMyRank();
            RefreshConnectState();
            RefreshFriendUserList();
            // Runs after the lists are redrawn and compares the newly loaded rank with the stored
            // one.
            TryShowRankChangingDialog();
        }

        private void OnGeProfilePhotoLoaded(GameEvent arg)
        {
            var param = arg as GeProfilePhotoLoaded;
            RefreshProfileImage(param.UserId);
        }

        private void OnGeRankingContextLoaded(GameEvent arg)
        {
            var param = arg as GeRankingContextLoaded;
            // Same flow as the friend handler, applied to the global list.
            globalUserLoadState = param.IsSuccess ? LoadState.Loaded : LoadState.None;

            RefreshMyRank();
            RefreshConnectState();
            RefreshGlobalUserList();
            TryShowRankChangingDialog();
        }

        public void ActiveTabPage(int index)
        {
            // Only an index past the end is ignored; a negative index is not checked here.
            if (tabPageList.Count <= index)
            {
                return;
            }

            ActiveTabPage(tabPageList[index].Go);
        }

        /// <summary>
        /// Restyles every tab, shows only the chosen tab's content and starts the load for a user
        /// tab. A page that is not in tabPageList leaves every tab unselected and currentTapIndex
        /// unchanged. The header refreshes run after the loop because they read currentTapIndex.
        /// </summary>
        public void ActiveTabPage(GameObject tabPageGo)
        {
            foreach (var tabPage in tabPageList)
            {
                var idx = tabPageList.IndexOf(tabPage);
                var select = tabPage.Go == tabPageGo;

                var buttonRectTransform = tabPage.Button.GetComponent<RectTransform>();
                buttonRectTransform.sizeDelta = new Vector2(buttonRectTransform.sizeDelta.x, select ? TabButtonSelectHeight : TabButtonUnselectHeight);
                tabPage.ButtonImage.sprite = select ? TabButtonSelect : TabButtonUnselect;
                tabPage.Content.SetActive(select);

                if (select)
                {
                    currentTapIndex = idx;
                    // Moves the selected page last among its siblings so it draws above the other
                    // pages.
                    tabPage.Go.transform.SetAsLastSibling();

                    if (idx == globalUserTapIndex)
                    {
                        if (G.MainContext.IsConnectFacebook)
                        {
                            // The state is set to Loading at once, before the connect callback
                            // runs, so the list shows the spinner until OnGeRankingContextLoaded
                            // reports the result.
                            FacebookHelper.TryConnect(() => { G.Rm.TryLoadRankingContext(); }, null);
                            globalUserLoadState = LoadState.Loading;
                        }
                        else
                        {
                            globalUserLoadState = LoadState.None;
                        }
                        
                        RefreshGlobalUserList();
                    } 
                    else if(idx == friendUserTapIndex)
                    {
                        if (G.MainContext.IsConnectFacebook)
                        {
                            // Friend scores are requested directly, without TryConnect;
                            // OnGeFriendScoreLoaded ends the Loading state. The league tab takes
                            // neither branch and starts no load.
                            FacebookHelper.TryLoadFriendScore();
                            friendUserLoadState = LoadState.Loading;
                        }
                        else
                        {
                            friendUserLoadState = LoadState.None;
                        }

                        RefreshFriendUserList();
                    }
                }
            }

            RefreshMyRank();
            RefreshConnectState();
        }

        /// <summary>
        /// Each league row shows the tag only on the current league, the check mark only when
        /// Rewarded and the claim button only when Rewardable; in any other state both are hidden.
        /// The asset threshold uses "N0" with the invariant culture, so 1234567 becomes "1,234,567"
        /// whatever the device locale.
        /// </summary>
        public void RefreshLeague()
        {
            var currentLeague = G.MainContext.GetLeauge();

            foreach (var pair in leaguePageSlotTable)
            {
                var league = pair.Key;
                var slot = pair.Value;

                var state = G.MainContext.GetLeaguePromotionRewardState(league);
                var currentFlag = currentLeague == league;
                var rewardGem = GameCalculator.CalcLeaguePromotionRewardGemCount(league);

                slot.Tag.SetActive(currentFlag);
                slot.RewardCheck.SetActive(state == LeaguePromotionRewardState.Rewarded);
                slot.RewardButton.SetActive(state == LeaguePromotionRewardState.Rewardable);
                slot.Asset.Text = G.StringBag.TranslateFormat("#sb(More_s)", League.GetAsset(league).ToString("N0", CultureInfo.InvariantCulture));
                slot.RewardGem.Text = rewardGem.ToString();
                slot.RewardButtonGem.Text = rewardGem.ToString();
            }
        }

        /// <summary>
        /// Two header layouts. When connected and on a user tab it shows that tab's rank
        /// (GlobalRank on the global tab, Rank on the friend tab), the player's name and assets.
        /// Otherwise it shows the league icon, "-" as the rank and the league name key.
        /// </summary>
        public void RefreshMyRank()
        {
            if (isConnected && currentTapIndex != leagueTapIndex)
            {
                var rank = currentTapIndex == globalUserTapIndex ? G.MainContext.GlobalRank : G.MainContext.Rank;

                var rankIcon = transform.Find("MyRank/RankIcon").GetComponent<Image>();
                var currentLeague = G.MainContext.GetLeauge();
                
                // A rank icon is looked up by number first, so rank 3 asks for
                // "Ui/Dialog/IconRankBig3"; when that lookup yields null, the league icon is used
                // instead.
                rankIcon.sprite = G.ResourceManager.LoadSprite(string.Format("Ui/Dialog/IconRankBig{0}", rank))
                                  ?? G.ResourceManager.LoadSprite(string.Format("Ui/Dialog/Rank{0}", currentLeague.ToString()));

                // The scale is chosen from the loaded sprite's name rather than from which lookup
                // succeeded: full size for a rank icon, 0.81 for a league icon.
                rankIcon.transform.localScale = rankIcon.sprite.name.StartsWith("IconRankBig") ? Vector3.one : Vector3.one*0.81f;
                
                rankIcon.SetNativeSize();

                var rankText = transform.Find("MyRank/RankText").GetComponent<TextLocalizer>();
                // A rank of 0 or below is shown as "-".
                rankText.Text = rank > 0 ? rank.ToString() : "-";

                var myNameText = transform.Find("MyRank/FacebookNameText").GetComponent<TextLocalizer>();
                myNameText.gameObject.SetActive(true);
                myNameText.Text = FacebookHelper.MyName;
                
                transform.Find("MyRank/MyLeagueText").gameObject.SetActive(false);
                transform.Find("MyRank/LeagueNameText").gameObject.SetActive(false);

                var assetMoneyText = transform.Find("MyRank/AssetMoney/Text").GetComponent<TextLocalizer>();
                assetMoneyText.Text = G.MainContext.GetMyAssetToString();
            }
            else
            {
                var rankIcon = transform.Find("MyRank/RankIcon").GetComponent<Image>();
                var currentLeague = G.MainContext.GetLeauge();

                rankIcon.sprite = G.ResourceManager.LoadSprite(string.Format("Ui/Dialog/Rank{0}", currentLeague.ToString()));
                rankIcon.transform.localScale = Vector3.one * 0.81f;
                rankIcon.SetNativeSize();

                var rankText = transform.Find("MyRank/RankText").GetComponent<TextLocalizer>();
                rankText.Text = "-";
                
                transform.Find("MyRank/FacebookNameText").gameObject.SetActive(false);
                transform.Find("MyRank/MyLeagueText").gameObject.SetActive(true);

                var leagueNameText = transform.Find("MyRank/LeagueNameText").GetComponent<TextLocalizer>();
                leagueNameText.gameObject.SetActive(true);
                leagueNameText.Text = string.Format("#sb({0})", currentLeague.ToString());

                var assetMoneyText = transform.Find("MyRank/AssetMoney/Text").GetComponent<TextLocalizer>();
                assetMoneyText.Text = G.MainContext.GetMyAssetToString();
            }
        }

        /// <summary>
        /// Shows the time left until the next full UTC hour, updated once a second. Example: at
        /// 14:37:20 UTC, nowHour is 14:00:00, nextHour is 15:00:00 and 00:22:40 remains.
        /// </summary>
        private IEnumerator RefreshUpdateTime()
        {
            var updateTimeText = transform.Find("MyRank/AssetMoney/UpdateTimeText").GetComponent<TextLocalizer>();

            while (true)
            {
                var now = DateTime.UtcNow;
                var nowHour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
                var nextHour = nowHour + new TimeSpan(1, 0, 0);
                var next = nextHour - now;
                updateTimeText.Text = StringHelper.TimeSpanToString(next);
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Sets up a user tab's content for one LoadState. None and Loading show the Disconnect
        /// panel; Loaded shows the Connect panel with the list and then runs onLoaded to fill it.
        /// </summary>
        private void RefreshUserList(GameObject content, LoadState state, Action onLoaded)
        {
            var loadingIndicator = content.transform.Find("Disconnect/Wait");

            switch (state)
            {
                case LoadState.None:
                    content.transform.Find("Connect").gameObject.SetActive(false);
                    content.transform.Find("Disconnect").gameObject.SetActive(true);
                    content.transform.Find("Disconnect/ConnectButton").gameObject.SetActive(true);
                    // With the ranking service off, the text reports maintenance instead of asking
                    // to connect, while the connect button stays visible.
                    content.transform.Find("Disconnect/Text").GetComponent<TextLocalizer>().Text = G.Rm.IsEnabledService ? 
                        "#sb(NotConnectedToFacebook)" : "#sb(RankingSystemMaintenance)";
                    loadingIndicator.gameObject.SetActive(false);
                    break;
                case LoadState.Loading:
                    content.transform.Find("Connect").gameObject.SetActive(false);
                    content.transform.Find("Disconnect").gameObject.SetActive(true);
                    content.transform.Find("Disconnect/ConnectButton").gameObject.SetActive(false);
                    content.transform.Find("Disconnect/Text").GetComponent<TextLocalizer>().Text = "#sb(LoadingToFacebook)";
                    loadingIndicator.gameObject.SetActive(true);
                    // Killing existing tweens first keeps repeated Loading redraws from stacking
                    // spin tweens; the new tween turns the icon a relative -360 degrees each
                    // second and loops without end.
                    loadingIndicator.transform.DOKill();
                    loadingIndicator.transform.DOLocalRotate(new Vector3(0, 0, -360), 1, RotateMode.Fast)
                        .SetEase(Ease.Linear).SetLoops(-1).SetRelative(true);
                    break;
                case LoadState.Loaded:
                    content.transform.Find("Connect").gameObject.SetActive(true);
                    content.transform.Find("Disconnect").gameObject.SetActive(false);
                    loadingIndicator.gameObject.SetActive(false);
                    if (onLoaded != null) onLoaded();
                    break;
            }
        }

        /// <summary>
        /// When the friend list is Loaded, sizes the content for all friends, redraws every pooled
        /// slot at its current Idx and scrolls so the player's row appears near the top.
        /// </summary>
        public void RefreshFriendUserList()
        {
            RefreshUserList(tabPageList[friendUserTapIndex].Content, friendUserLoadState, () =>
            {
                var slotList = userPageSlotDic[UserType.Friend];
                var slotHeight = slotList[0].RectTransform.sizeDelta.y;
                // The content is never shorter than the viewport: 3 friends at 100 each give 300,
                // so a 500 viewport keeps 500. This keeps the scroll range used by ReusePageSlot
                // at zero or more.
                friendUserListContent.sizeDelta = new Vector2(0,
                    Math.Max(slotHeight*FacebookHelper.FriendList.Count, friendUserList.sizeDelta.y));

                for (var i = 0; i < slotList.Count; i++)
                {
                    RefreshFriendUser(slotList[i]);
                }

                // The target row is three above the player's, clamped at 0: index 10 gives 7, and
                // a missing player gives -1 from FindIndex and a target of 0.
                var myRankIdx = Math.Max(FacebookHelper.FriendList.FindIndex(u => u.Id == FacebookHelper.MyId) - 3, 0);
                // Scrolls only when the current position is more than two rows from the target,
                // then waits 0.2 s and tweens there in 0.5 s. Setting the content as the sequence
                // target lets DOKill cancel a pending scroll before a new one starts.
                if (Mathf.Abs(friendUserListContent.anchoredPosition.y/slotHeight - myRankIdx) > 2)
                {
                    friendUserListContent.DOKill();
                    DOTween.Sequence().SetTarget(friendUserListContent)
                        .AppendInterval(0.2f)
                        .Append(
                            friendUserListContent.DOAnchorPosY(slotHeight*myRankIdx, 0.5f)
                        );
                }
            });
        }

        /// <summary>
        /// Draws the friend at slot.Idx, or blanks the row when Idx is past the end of the friend
        /// list. Friend rows never show the Top marker, delta rank or flag.
        /// </summary>
        private void RefreshFriendUser(UserPageSlot slot)
        {
            var user = slot.Idx >= FacebookHelper.FriendList.Count ? User.Empty : FacebookHelper.FriendList[slot.Idx];

            if (User.IsEmpty(user))
            {
                slot.User = User.Empty;

                slot.Bg.color = slot.BgColor;
                slot.Dot.SetActive(false);
                slot.Content.SetActive(false);
            }
            else
            {
                slot.User = user;

                slot.Bg.color = user.Id == FacebookHelper.MyId ? SlotSelectedColor : slot.BgColor;

                slot.Dot.SetActive(false);

                slot.Content.SetActive(true);

                slot.Top.SetActive(false);
                // Rank badges exist only for ranks 1 to 10; see GetRankImage.
                slot.RankImage.gameObject.SetActive(user.Rank <= 10);
                slot.RankImage.sprite = GetRankImage(user.Rank);
                // Ranks at or above the search cap are shown as the cap minus one with a plus
                // sign: with a cap of 100, rank 150 shows "99+".
                slot.Rank.Text = user.Rank < GameConst.Data.MaxFriendScoreSearchCount
                    ? user.Rank.ToString()
                    : string.Format("{0}+", GameConst.Data.MaxFriendScoreSearchCount - 1);
                slot.DeltaRank.Text = string.Empty;
                slot.Profile.sprite = FacebookHelper.GetProfileSprite(user.Id);
                slot.FlagImage.gameObject.SetActive(false);
                slot.Name.Text = user.Name;
                slot.AssetMoney.Text = Score.ToMoneyString(user.Score);
            }
        }

        /// <summary>
        /// Same sizing, redraw and scroll-to-player steps as the friend list, using the merged
        /// ranking list and matching the player by FacebookId.
        /// </summary>
        public void RefreshGlobalUserList()
        {
            RefreshUserList(tabPageList[globalUserTapIndex].Content, globalUserLoadState, () =>
            {
                var slotList = userPageSlotDic[UserType.Global];
                var slotHeight = slotList[0].RectTransform.sizeDelta.y;
                globalUserListContent.sizeDelta = new Vector2(0,
                    Math.Max(slotHeight*G.Rm.RankingDataMergeList.Count, globalUserList.sizeDelta.y));

                for (var i = 0; i < slotList.Count; i++)
                {
                    RefreshGlobalUser(slotList[i]);
                }

                var myRankIdx = Math.Max(G.Rm.RankingDataMergeList.FindIndex(r => r.FacebookId == FacebookHelper.MyId) - 3,
                    0);
                if (Mathf.Abs(globalUserListContent.anchoredPosition.y/slotHeight - myRankIdx) > 2)
                {
                    globalUserListContent.DOKill();
                    DOTween.Sequence().SetTarget(globalUserListContent)
                        .AppendInterval(0.2f)
                        .Append(
                            globalUserListContent.DOAnchorPosY(slotHeight*myRankIdx, 0.5f)
                        );
                }
            });
        }

        /// <summary>
        /// Three cases by slot.Idx. Past the end of the merged list the row is blank, an entry that
        /// forms an empty User shows only the dot, and any other entry is drawn in full.
        /// </summary>
        private void RefreshGlobalUser(UserPageSlot slot)
        {
            if (G.Rm.RankingDataMergeList.Count <= slot.Idx)
            {
                slot.Bg.color = slot.BgColor;
                slot.Dot.SetActive(false);
                slot.Content.SetActive(false);
            }
            else
            {
                var data = G.Rm.RankingDataMergeList[slot.Idx];
                var user = new User() { Id = data.FacebookId, Name = data.Name, Rank = data.Rank, Score = data.Score };
                if (User.IsEmpty(user))
                {
                    slot.Bg.color = slot.BgColor;
                    slot.Dot.SetActive(true);
                    slot.Content.SetActive(false);
                }
                else
                {
                    // Ranks within the count of the top list are shown as numbers; ranks beyond it
                    // show the percentile string and turn on Top. With 100 top entries, rank 80
                    // shows "80" while rank 5000 shows a percentile.
                    var isTop = user.Rank <= G.Rm.RankingDataTopList.Count;
                    slot.User = user;

                    slot.Bg.color = user.Id == FacebookHelper.MyId ? SlotSelectedColor : slot.BgColor;

                    slot.Dot.SetActive(false);

                    slot.Content.SetActive(true);

                    slot.Top.SetActive(!isTop);
                    slot.RankImage.gameObject.SetActive(user.Rank <= 10);
                    slot.RankImage.sprite = GetRankImage(user.Rank);
                    slot.Rank.Text = isTop?  user.Rank.ToString() : G.Rm.GetRankPercentileString(user.Rank);
                    // Only the player's row gets delta text; the color is still set on every row
                    // from MyDeltaRank, red when above 0 and blue otherwise.
                    slot.DeltaRank.Text = user.Id == FacebookHelper.MyId ? G.Rm.MyDeltaRankString : string.Empty;
                    slot.DeltaRank.TextUi.color = G.Rm.MyDeltaRank > 0 ? Color.red : Color.blue;
                    slot.Profile.sprite = FacebookHelper.GetProfileSprite(user.Id);
                    slot.FlagImage.sprite = G.ResourceManager.LoadSprite(IfCountryDialog.GetNationalFlagImageName(data.CountryCode));
                    slot.Name.Text = user.Name;
                    slot.AssetMoney.Text = Score.ToMoneyString(user.Score);
                }
            }
        }

        /// <summary>
        /// Called when a profile photo finishes loading. It updates the first slot in each list
        /// that shows that user id, since List.Find returns only the first match.
        /// </summary>
        public void RefreshProfileImage(string userId)
        {
            foreach (var slotList in userPageSlotDic.Values)
            {
                var slot = slotList.Find((s) => s.User != null && s.User.Id == userId);
                if (slot != null)
                {
                    slot.Profile.sprite = FacebookHelper.GetProfileSprite(userId);
                }
            }
        }

        public void RefreshConnectState()
        {
            var connectStateText = transform.Find("MyRank/ConnectStateText").GetComponent<TextLocalizer>();
            // The key is "#sb(Connected)" or "#sb(Disconnected)", decided by the three checks in
            // isConnected.
            connectStateText.Text = string.Format("#sb({0})", isConnected ? "Connected" : "Disconnected");
        }

        public void RefreshNationalFlagImage()
        {
            var countryButtonImage = transform.Find("MyRank/NationalFlagImage").GetComponent<Image>();
            countryButtonImage.sprite = G.ResourceManager.LoadSprite(IfCountryDialog.GetNationalFlagImageName(G.MainContext.CountryCode));
        }

        /// <summary>
        /// Ranks 1 to 3 get their own icon and ranks 4 to 10 share IconRank4, since the number is
        /// capped at 4. Rank 0, negative ranks and ranks above 10 give null.
        /// </summary>
        private Sprite GetRankImage(long rank)
        {
            if (rank <= 0 || rank > 10)
            {
                return null;
            }

            return G.ResourceManager.LoadSprite(string.Format("Ui/Dialog/IconRank{0}", Math.Min(rank, 4)));
        }

        /// <summary>
        /// Compares the rank from FacebookHelper with the stored G.MainContext.Rank. The dialog is
        /// shown only when both users (at myRank and myRank + 1) are present and the rank number
        /// got smaller; then the new rank is stored and saved, so the same change is not shown
        /// twice. Example: stored 8, now 5 gives a dialog with ranks 5 and 6, then 5 is saved. A
        /// rank of 0 returns before saving. With a stored 0, a positive rank is never smaller, so
        /// no dialog shows and the rank is simply saved.
        /// </summary>
        public void TryShowRankChangingDialog()
        {
            long myRank = FacebookHelper.GetMyRank();
            if (myRank == 0)
            {
                return;
            }

            var rankHigherUser = FacebookHelper.GetUser(myRank);
            var rankLowerUser = FacebookHelper.GetUser(myRank + 1);

            if (!User.IsEmpty(rankHigherUser) && !User.IsEmpty(rankLowerUser) && myRank < G.MainContext.Rank)
            {
                var handle = G.UiManager.ShowModalPrefabByName("RankChangingDialog", UiManager.ModalOption.BlackCurtain);
                if (handle != null)
                {
                    var dialog = handle.Dialog as IfRankChangingDialog;
                    dialog.SetUser(rankHigherUser, rankLowerUser);
                }
            }

            G.MainContext.Rank = myRank;
            G.MainContext.Save();
        }
    }
}
