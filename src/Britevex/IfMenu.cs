/*
 * Drives the game's main side menus: a buff badge with a live countdown, a regular-customer button
 * with a pointing-finger hint, shop, ranking, new farmland and management dialogs, and the
 * platform social buttons. Awake caches child objects by path, and Start wires click listeners and
 * sets the starting hidden states. OnEnable subscribes to game events and to
 * SocialManager.OnConnect, and OnDisable removes those same handlers. Game events then call
 * UpdateBuffIcon and UpdateRegularCustomerButton, which read shared state from G.MainContext. The
 * fields updateBuffRemainTimeCoroutine, updateMinimizeDialogIconCoroutine, isBuffIconShown and
 * newRegularCustomerCount hold the last applied state, so repeated events only animate real
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Britevex
{
	using D = ItemData;
	
	//=========================================================================
	//
	//  IfMenu
	//
	//=========================================================================
	public class IfMenu : Windler
	{
		// Static function
		//--------------------------------------------------------------------
		public static bool IsNotMatchGPGSId
		{
			get
			{
				// True only on Android when both stored hashes are non-empty and differ. For
				// example, "abc" against "xyz" gives true, while an empty hash on either side
				// gives false, so a not-yet-known id never blocks the leaderboard.
				return (G.IsAndroid ? (!string.IsNullOrEmpty(G.SocialManager.UserIdHash) &&
				                       !string.IsNullOrEmpty(G.MainContext.GPGSUserIdHash) &&
				                       (G.SocialManager.UserIdHash != G.MainContext.GPGSUserIdHash)) : false);
			}
		}
		
		
		// Member variable
		//--------------------------------------------------------------------
		private Coroutine updateBuffRemainTimeCoroutine;
		/// <summary>
		/// Holds the coroutine that pops in the minimize-dialog icon while the jackpot buff is
		/// attached. It is non-null only while that coroutine runs, and OnGeJackpotBuffChanged uses
		/// it to stop and restart the coroutine.
		/// </summary>
		private Coroutine updateMinimizeDialogIconCoroutine;
		
		// Member reference
		private Image buffIcon;
		private Image buffUpDownIcon;
		private Text buffDesc;
		private TextLocalizer buffDescText;
		private TextLocalizer buffRemainTimeText;
		private Button regularCustomerButton;
		private RectTransform regularCustomerFinger;
		private Button shopButton;
		private Button rankingButton;
		private GameObject rankingButtonUpdateImageGo;
		private Button gpgsButton;
		private GameObject gpgsMenu;
		private Button gpgsAchievementButton;
		private Button gpgsLeaderboardButton;
		private Button gameCenterButton;
		private GameObject minimizeDialogIcon;
		private Button newFarmlandButton;
		private Button managementButton;
		
		
		// MonoBehaviour function
		//--------------------------------------------------------------------
		protected override void Awake()
		{
			base.Awake();
			
			// Each path must exist under this object, because Find returns null for a missing
			// child and the following GetComponent or gameObject call would then throw. Desc is
			// read twice, once for its Text alignment and once for its localized content.
			buffIcon                     = transform.Find("LeftMenu/BuffIcon")                   .GetComponent<Image>();
			buffUpDownIcon               = transform.Find("LeftMenu/BuffIcon/UpDown")            .GetComponent<Image>();
			buffDesc                     = transform.Find("LeftMenu/BuffIcon/Desc")              .GetComponent<Text>();
			buffDescText                 = transform.Find("LeftMenu/BuffIcon/Desc")              .GetComponent<TextLocalizer>();
			buffRemainTimeText           = transform.Find("LeftMenu/BuffIcon/RemainTime")        .GetComponent<TextLocalizer>();
			regularCustomerButton        = transform.Find("LeftMenu/RegularCustomerButton")      .GetComponent<Button>();
			regularCustomerFinger        = transform.Find("LeftMenu/RegularCustomerFinger")      .GetComponent<RectTransform>();
			shopButton                   = transform.Find("LeftMenu/ShopButton")                 .GetComponent<Button>();
			rankingButton                = transform.Find("LeftMenu/RankingButton")              .GetComponent<Button>();
			rankingButtonUpdateImageGo   = transform.Find("LeftMenu/RankingButton/UpdateImage")  .gameObject;
			gpgsButton                   = transform.Find("LeftMenu/GPGSButton")                 .GetComponent<Button>();
			gpgsMenu                     = transform.Find("LeftMenu/GPGSMenu")                   .gameObject;
			gpgsAchievementButton        = transform.Find("LeftMenu/GPGSMenu/AchievementButton") .GetComponent<Button>();
			gpgsLeaderboardButton        = transform.Find("LeftMenu/GPGSMenu/LeaderboardButton") .GetComponent<Button>();
			gameCenterButton             = transform.Find("LeftMenu/GameCenterButton")           .GetComponent<Button>();
			minimizeDialogIcon           = transform.Find("RightMenu/MinimizeDialogIcon")        .gameObject;
			newFarmlandButton            = transform.Find("RightMenu/NewFarmlandButton")         .GetComponent<Button>();
			managementButton             = transform.Find("RightMenu/ManagementButton")          .GetComponent<Button>();
			
			rankingButton.gameObject.SetActive(false);
		}
		
		private void OnEnable()
		{
			// Each registration here has a matching Unregister in OnDisable, so a disabled menu
			// gets no events and handlers are not stacked on re-enable.
			G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadStart),          OnGeGameDataLoadStart);
			G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadFinished),       OnGeGameDataLoadFinished);
			G.GameEventSystem.RegisterHandler(typeof(GeBuffChanged),                OnGeBuffChanged);
			G.GameEventSystem.RegisterHandler(typeof(GeJackpotBuffChanged),         OnGeJackpotBuffChanged);
			G.GameEventSystem.RegisterHandler(typeof(GeCurrentFarmlandChanged),     OnGeCurrentFarmlandChanged);
			G.GameEventSystem.RegisterHandler(typeof(GeRegularCustomerNotify),      OnGeRegularCustomerNotify);
			G.GameEventSystem.RegisterHandler(typeof(GeGameCenterConnectChanged),   OnGeGameCenterConnectChanged);
			
			G.SocialManager.OnConnect += UpdateGPGSMenu;
		}
		
		private void Start()
		{
			regularCustomerButton       .onClick.AddListener(OnClickRegularCustomerButton);
			shopButton                  .onClick.AddListener(OnClickShopButton);
			rankingButton               .onClick.AddListener(OnClickRankingButton);
			gpgsButton                  .onClick.AddListener(OnClickGPGSButton);
			gpgsAchievementButton       .onClick.AddListener(OnClickGPGSAchievementButton);
			gpgsLeaderboardButton       .onClick.AddListener(OnClickGPGSLeaderboardButton);
			gameCenterButton            .onClick.AddListener(OnClickGameCenterButton);
			newFarmlandButton           .onClick.AddListener(OnClickNewFarmlandButton);
			managementButton            .onClick.AddListener(OnClickManagementButton);
			
			// The sale badge on the shop button is set once at Start from the item table and is
			// not refreshed later.
			shopButton.transform.Find("SaleImage").gameObject.SetActive(D.Table.IsContainSaleItems);
			
			gpgsMenu.SetActive(false);
			
			gpgsButton         .gameObject.SetActive(G.IsAndroid);
			gameCenterButton   .gameObject.SetActive(G.IsIOS);
			
			// The buff icon and regular-customer button start at zero scale. isBuffIconShown and
			// newRegularCustomerCount are reset to match, so the first update animates them in
			// from a known state.
			buffIcon.transform.localScale = Vector3.zero;
			isBuffIconShown = false;
			
			regularCustomerButton.transform.localScale = Vector3.zero;
			regularCustomerButton.interactable = false;
			newRegularCustomerCount = 0;
		}
		
		private void OnDisable()
		{
			G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadStart),          OnGeGameDataLoadStart);
			G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadFinished),       OnGeGameDataLoadFinished);
			G.GameEventSystem.UnregisterHandler(typeof(GeBuffChanged),                OnGeBuffChanged);
			G.GameEventSystem.UnregisterHandler(typeof(GeJackpotBuffChanged),         OnGeJackpotBuffChanged);
			G.GameEventSystem.UnregisterHandler(typeof(GeCurrentFarmlandChanged),     OnGeCurrentFarmlandChanged);
			G.GameEventSystem.UnregisterHandler(typeof(GeRegularCustomerNotify),      OnGeRegularCustomerNotify);
			G.GameEventSystem.UnregisterHandler(typeof(GeGameCenterConnectChanged),   OnGeGameCenterConnectChanged);
			
			G.SocialManager.OnConnect -= UpdateGPGSMenu;
		}
		
		
		// Callback function
		//--------------------------------------------------------------------
		// Game Event
		private void OnGeGameDataLoadStart(GameEvent arg)
		{
			// Stops the countdown while game data reloads. OnGeGameDataLoadFinished restarts it
			// through UpdateBuffIcon if a buff is still active.
			if(updateBuffRemainTimeCoroutine != null) {
				StopCoroutine(updateBuffRemainTimeCoroutine);
				updateBuffRemainTimeCoroutine = null;
			}
		}
		
		private void OnGeGameDataLoadFinished(GameEvent arg)
		{
			// The ranking badge shows once the stored tick time has passed. OnClickRankingButton
			// pushes that time to the next midnight.
			rankingButtonUpdateImageGo.SetActive(G.MainContext.RankingButtonUpdateIconShowTime < DateTime.Now.Ticks);
			
			UpdateBuffIcon();
			UpdateRegularCustomerButton();
		}
		
		private void OnGeBuffChanged(GameEvent arg)
		{
			UpdateBuffIcon();
		}
		
		private void OnGeJackpotBuffChanged(GameEvent arg)
		{
			var ev = arg as GeJackpotBuffChanged;
			
			UpdateBuffIcon();
			
			// Any running icon coroutine is stopped and the icon is hidden first, so at most one
			// coroutine runs. A new one starts only while the jackpot buff is attached.
			if(updateMinimizeDialogIconCoroutine != null) {
				minimizeDialogIcon.SetActive(false);
				StopCoroutine(updateMinimizeDialogIconCoroutine);
				updateMinimizeDialogIconCoroutine = null;
			}
			
			if(ev.IsAttached) {
				updateMinimizeDialogIconCoroutine = StartCoroutine(UpdateMinimizeDialogIcon());
			}
		}
		
		private void OnGeCurrentFarmlandChanged(GameEvent arg)
		{
			var ev = arg as GeCurrentFarmlandChanged;
			
			// The management button is visible only when a current farmland exists, which matches
			// the null guard in OnClickManagementButton.
			managementButton.gameObject.SetActive(ev.Farmland != null);
			
			UpdateRegularCustomerButton();
		}
		
		private void OnGeRegularCustomerNotify(GameEvent arg)
		{
			UpdateRegularCustomerButton();
		}
		
		private void OnGeGameCenterConnectChanged(GameEvent arg)
		{
			var ev = arg as GeGameCenterConnectChanged;
			
			// On logout the GPGS submenu is closed, so it does not stay open without a connection.
			if(!ev.IsLogin) {
				TweenHelper.PlayHide(gpgsMenu.transform);
				gpgsMenu.SetActive(false);
			}
		}
		
		// Event handler
		private void OnClickRegularCustomerButton()
		{
			// Jumps to the next farmland, in sorted order after the current one, whose regular
			// customer needs confirmation. The search wraps around to the start of the list.
			List<Farmland> farmlandList = G.MainContext.GetSortedFarmlandList();
			
			int index = farmlandList.FindIndex(f => f == G.MainContext.CurrentFarmland);
			
			// If the current farmland is missing or last, the search starts at 0. For example,
			// with 4 farmlands and the current one at index 1, the search starts at 2.
			if(index == -1 || index >= farmlandList.Count - 1) {
				index = 0;
			}
			else {
				++index;
			}
			
			// FindIndex with a start index only searches from that index to the end. If nothing
			// matches there, the second search covers the whole list from 0.
			int goToIndex = farmlandList.FindIndex(index, f => f.GetRegularCustomer().IsNeedConfirm);
			
			if(goToIndex == -1) {
				goToIndex = farmlandList.FindIndex(f => f.GetRegularCustomer().IsNeedConfirm);
			}
			
			HideRegularCustomerFingerImage();
			
			G.GameEventSystem.TriggerEvent(new GeFarmlandPageChange() {
				Index = goToIndex
			});
			
			G.SoundManager.Play("button");
		}
		
		private void OnClickShopButton()
		{
			G.UiManager.ShowModalPrefabByName("ShopDialog", UiManager.ModalOption.BlackCurtain);
			
			TweenHelper.PlayClick(shopButton);
			
			G.SoundManager.Play("button");
		}
		
		private void OnClickRankingButton()
		{
			if(IfNetworkCheckDialog.ShowNetworkCheckDialog())
				return;
			
			if(string.IsNullOrEmpty(G.MainContext.CountryCode)) {
				// With no country code cached, the code is fetched first and the ranking dialog
				// opens in the callback. GetCountryCode always invokes the callback, so the dialog
				// opens even if the request fails.
				StartCoroutine(GetCountryCode(() => { G.UiManager.ShowModalPrefabByName("RankingDialog", UiManager.ModalOption.BlackCurtain); }));
			}
			else {
				G.UiManager.ShowModalPrefabByName("RankingDialog", UiManager.ModalOption.BlackCurtain);
			}
			
			if(rankingButtonUpdateImageGo.activeSelf) {
				rankingButtonUpdateImageGo.SetActive(false);
				
				// Hides the badge until the start of the next day. For example, a click at 15:00
				// stores 00:00 of the following day, and OnGeGameDataLoadFinished compares against
				// it.
				G.MainContext.RankingButtonUpdateIconShowTime = (DateTime.Now.Date + new TimeSpan(1, 0, 0, 0)).Ticks;
			}
			
			TweenHelper.PlayClick(rankingButton);
			
			G.SoundManager.Play("button");
		}
		
		private IEnumerator GetCountryCode(Action callback)
		{
			WWW www = new WWW(string.Format("http://country-service.example/appsflyer_country_code?id={0}", ExternalServiceManager.GetSnuid()));
			
			yield return www;
			
			// The response text is used only when the request had no error and returned a body. It
			// is converted through Country.ConvAvailableCountryCode.
			if(www.error == null && !string.IsNullOrEmpty(www.text)) {
				G.MainContext.CountryCode = Country.ConvAvailableCountryCode(www.text);
			}
			
			// If the code is still empty, it falls back to a country chosen from the game
			// language. Languages not listed leave the code empty, and the callback still runs.
			if(string.IsNullOrEmpty(G.MainContext.CountryCode)) {
				switch(G.MainContext.Language) {
					case Language.English:          G.MainContext.CountryCode = "US"; break;
					case Language.Korean:           G.MainContext.CountryCode = "KR"; break;
					case Language.German:           G.MainContext.CountryCode = "DE"; break;
					case Language.Spanish:          G.MainContext.CountryCode = "ES"; break;
					case Language.French:           G.MainContext.CountryCode = "FR"; break;
					case Language.Italian:          G.MainContext.CountryCode = "IT"; break;
					case Language.Dutch:            G.MainContext.CountryCode = "NL"; break;
					case Language.Portuguese:       G.MainContext.CountryCode = "PT"; break;
					case Language.Turkish:          G.MainContext.CountryCode = "TR"; break;
					case Language.Indonesian:       G.MainContext.CountryCode = "ID"; break;
					case Language.Russian:          G.MainContext.CountryCode = "RU"; break;
					case Language.ChineseSimplified:G.MainContext.CountryCode = "CN"; break;
					case Language.ChineseTraditional:G.MainContext.CountryCode = "CN"; break;
					case Language.Japanese:         G.MainContext.CountryCode = "JP"; break;
					case Language.Arabic:           G.MainContext.CountryCode = "SA"; break;
					case Language.Thai:             G.MainContext.CountryCode = "TH"; break;
				}
			}
			
			callback();
		}
		
		
		private void OnClickGPGSButton()
		{
			// Toggles the submenu. It opens only when the menu is closed and the social service is
			// connected; in every other case it hides.
			Action onClick = () => {
				bool showMenu = !gpgsMenu.activeSelf && G.SocialManager.IsConnected;
				
				if(showMenu) {
					TweenHelper.PlayShow(gpgsMenu.transform);
				}
				else {
					TweenHelper.PlayHide(gpgsMenu.transform);
				}
				
				gpgsMenu.SetActive(showMenu);
				
				TweenHelper.PlayClick(gpgsButton);
				
				G.SoundManager.Play("button");
			};
			
			if(!G.SocialManager.IsConnected) {
				// When not connected, a connect attempt runs first and the toggle runs whatever
				// the result. A failed attempt therefore just hides the menu.
				G.SocialManager.TryConnect(isSuccess => onClick());
			}
			else {
				onClick();
			}
		}
		
		private void OnClickGPGSAchievementButton()
		{
			if(IfNetworkCheckDialog.ShowNetworkCheckDialog())
				return;
			
			G.SocialManager.TryConnectAndAction(() => {
				G.SocialManager.TryShowAchievementsUI();
			});
			
			TweenHelper.PlayClick(gpgsAchievementButton);
			
			G.SoundManager.Play("button");
		}
		
		private void OnClickGPGSLeaderboardButton()
		{
			if(IfNetworkCheckDialog.ShowNetworkCheckDialog())
				return;
			
			// The decimal asset is clamped to long.MaxValue before conversion, because
			// decimal.ToInt64 throws on values outside the long range. The score is taken at click
			// time and captured by the callback.
			long score = decimal.ToInt64(Math.Min(G.MainContext.GetMyAsset(), long.MaxValue));
			G.SocialManager.TryConnectAndAction(() => {
				// When the signed-in account's hash differs from the stored one, nothing is
				// submitted or shown.
				if(IsNotMatchGPGSId)
					return;
				if(G.IsRelease) {
					// In release builds the score is submitted first, and the leaderboard UI opens
					// in the callback whether or not the submit succeeded.
					G.SocialManager.TryUpdateScore(score,
					                               GameConst.Data.GoogleLeaderBoardId,
					                               isSuccess => { G.SocialManager.TryShowLeaderboardUI(); });
				}
				else {				
					G.SocialManager.TryShowLeaderboardUI();				
				}
			});

			TweenHelper.PlayClick(gpgsLeaderboardButton);
			
			G.SoundManager.Play("button");
		}
		
		private void OnClickGameCenterButton()
		{
			if(IfNetworkCheckDialog.ShowNetworkCheckDialog())
				return;
			
			if(G.IsRelease) {
				// In release builds the score goes to the Apple leaderboard id, then the
				// achievements UI opens whatever the result. Other builds open it directly.
				long score = decimal.ToInt64(Math.Min(G.MainContext.GetMyAsset(), long.MaxValue));
				G.SocialManager.TryUpdateScore(score,
				                               GameConst.Data.AppleLeaderBoardId,
				                               isSuccess => { G.SocialManager.TryShowAchievementsUI(); });
			}
			else {
				G.SocialManager.TryShowAchievementsUI();
			}
			
			TweenHelper.PlayClick(gameCenterButton);
			
			G.SoundManager.Play("button");
		}
		
		private void OnClickNewFarmlandButton()
		{
			G.UiManager.ShowModalPrefabByName("NewFarmlandDialog", UiManager.ModalOption.BlackCurtain);
			
			TweenHelper.PlayClick(newFarmlandButton);
			
			G.SoundManager.Play("button");
		}
		
		private void OnClickManagementButton()
		{
			if(G.MainContext.CurrentFarmland == null)
				return;
			
			// A null handle is checked before use, so the dialog is only set up when the show call
			// returned a dialog.
			UiDialogHandle handle = G.UiManager.ShowModalPrefabByName("ManagementDialog", UiManager.ModalOption.BlackCurtain);
			if(handle != null)
			{
				IfManagementDialog dialog = handle.Dialog as IfManagementDialog;
				dialog.Setup(G.MainContext.CurrentFarmland);
			}
			
			TweenHelper.PlayClick(managementButton);
			
			G.SoundManager.Play("button");
		}
		
		// Member function
		//--------------------------------------------------------------------
		// BuffIcon
		private bool isBuffIconShown;
		
		/// <summary>
		/// The jackpot buff takes precedence over the normal buff whenever it is active. Only one
		/// buff is shown at a time.
		/// </summary>
		private void UpdateBuffIcon()
		{
			Buff buff = (G.MainContext.GetJackpotBuff().IsActive ? G.MainContext.GetJackpotBuff() : G.MainContext.GetBuff());
			if(buff.IsActive) {
				BuffData data = buff.Data;
				
				string buffDescText = null;
				Sprite upDownSprite = null;
				
				TextAnchor alignment = TextAnchor.MiddleRight;
				
				switch(data.Type) {
					case BuffType.SellVariation : {
						// Shows the deviation from 1.0 as a percentage. For example, F0 1.25 gives
						// "25%" with the Up arrow, and F0 0.8 gives "20%" with the Down arrow.
						buffDescText = string.Format("{0}%", Mathf.RoundToInt(Mathf.Abs((data.F0 - 1.0f) * 100.0f)));
						upDownSprite = G.ResourceManager.LoadSprite(string.Format("Ui/Game/Menu/Buff/{0}", (data.F0 > 1.0f ? "Up" : "Down")));
					} break;

					case BuffType.ProductSpeed : {
						// A non-zero F0 is shown as a multiplier, so 2 gives "X2". A zero F0 shows
						// a centered localized "Stop" tag instead.
						buffDescText = (data.F0 != 0.0f ? string.Format("X{0}", Mathf.RoundToInt(data.F0)) : "#sb(Stop)");
						alignment    = (data.F0 != 0.0f ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter);
					} break;
					case BuffType.CustomerAppearRate : {
						// Values above 1 are shown as a multiplier, so 3 gives "X3". Other values
						// are shown as a percentage drop, so 0.5 gives "50%" with the Down arrow.
						buffDescText = (data.F0 > 1.0f ? string.Format("X{0}", Mathf.RoundToInt(data.F0)) : string.Format("{0}%", Mathf.RoundToInt(Mathf.Abs((data.F0 - 1.0f) * 100.0f))));
						upDownSprite = G.ResourceManager.LoadSprite(string.Format("Ui/Game/Menu/Buff/{0}", (data.F0 > 1.0f ? "Up" : "Down")));
					} break;
					case BuffType.Tap : {
						buffDescText = (data.F0 != 0.0f ? string.Format("X{0}", Mathf.RoundToInt(data.F0)) : "#sb(Auto)");
						alignment    = (data.F0 != 0.0f ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter);
					} break;
					
					case BuffType.BadEventGuard : {
						// This buff shows no text, only its icon, with centered alignment.
						buffDescText = string.Empty;
						alignment    = TextAnchor.MiddleCenter;
					} break;
				}
				
				buffIcon.sprite = G.ResourceManager.LoadSprite(data.IconPath);
				buffDesc.alignment = alignment;
				
				// this. selects the TextLocalizer field, because the local string of the same name
				// shadows it.
				this.buffDescText.Text = buffDescText;
				
				// Only SellVariation and CustomerAppearRate set an arrow sprite, so the arrow
				// object is hidden for the other types.
				buffUpDownIcon.gameObject.SetActive(upDownSprite != null);
				
				if(upDownSprite != null) {
					buffUpDownIcon.sprite = upDownSprite;
				}
				
				// The countdown is restarted on every update, so only one copy runs and it reads
				// the buff that is now active.
				if(updateBuffRemainTimeCoroutine != null) {
					StopCoroutine(updateBuffRemainTimeCoroutine);
				}
				updateBuffRemainTimeCoroutine = StartCoroutine(UpdateBuffRemainTime());
				
				TweenHelper.PlayShow(buffIcon.transform);
			}
			else {
				if(updateBuffRemainTimeCoroutine != null) {
					StopCoroutine(updateBuffRemainTimeCoroutine);
					updateBuffRemainTimeCoroutine = null;
				}
				// The hide animation plays only if the icon was shown, so a repeated inactive
				// update does not replay it.
				if(isBuffIconShown) {
					TweenHelper.PlayHide(buffIcon.transform);
				}
			}
			
			// Records visibility for the next call's hide check.
			isBuffIconShown = buff.IsActive;
		}
		
		private IEnumerator UpdateBuffRemainTime()
		{
			// The buff is chosen once at start. The loop ends when that buff expires, and
			// UpdateBuffIcon restarts it on change.
			Buff buff = (G.MainContext.GetJackpotBuff().IsActive ? G.MainContext.GetJackpotBuff() : G.MainContext.GetBuff());
			while(buff.IsActive) {
				// Remaining seconds are rounded before formatting. For example, 65.4 becomes a
				// 65-second span, 1 min 5 s.
				buffRemainTimeText.Text = StringHelper.TimeSpanToString(new TimeSpan(0, 0, Mathf.RoundToInt(buff.RemainTime)));
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		private IEnumerator UpdateMinimizeDialogIcon()
		{
			while(true) {
				// Polls every 0.1 s and pops the icon in when any modal counted by
				// GetModalCount(true) is open. The coroutine never hides the icon;
				// OnGeJackpotBuffChanged does that when it stops this coroutine.
				if(!minimizeDialogIcon.activeSelf && G.UiManager.GetModalCount(true) > 0) {
					minimizeDialogIcon.SetActive(true);
					minimizeDialogIcon.transform.localScale = Vector3.zero;
					
					minimizeDialogIcon.transform.DOScale(0.3f, 0.3f).SetEase(Ease.OutBack);
				}
				
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		// RegularCustomerButton
		private int newRegularCustomerCount;
		
		private void UpdateRegularCustomerButton()
		{
			// Counts farmlands whose regular customer has appeared and still needs confirmation.
			int needConfirmRegularCustomerCount = G.MainContext.GetFarmlandList().Count(f => f.GetRegularCustomer().IsAppear && f.GetRegularCustomer().IsNeedConfirm);
			
			// Animations run only when the count changes. Reaching 1 shows the button, reaching 0
			// hides it, a rise such as 2→3 punches it larger, and a fall such as 3→2 punches it
			// smaller.
			if(newRegularCustomerCount != needConfirmRegularCustomerCount) {
				if(needConfirmRegularCustomerCount == 1) {
					TweenHelper.PlayShow(regularCustomerButton.transform);
				}
				else if(needConfirmRegularCustomerCount == 0) {
					TweenHelper.PlayHide(regularCustomerButton.transform);
				}
				else if(needConfirmRegularCustomerCount > newRegularCustomerCount) {
					TweenHelper.PlayMagPunch(regularCustomerButton.transform);
				}
				else if(needConfirmRegularCustomerCount < newRegularCustomerCount) {
					TweenHelper.PlayMinPunch(regularCustomerButton.transform);
				}
				
				regularCustomerButton.interactable = (needConfirmRegularCustomerCount > 0);
				newRegularCustomerCount = needConfirmRegularCustomerCount;
			}
			
			if(needConfirmRegularCustomerCount > 0) {
				// The finger hint is shown at most three times over the game's lifetime, tracked
				// by used tags 1 to 3. Once tag 3 is recorded, the hint never appears again.
				string tag = string.Format("{0}{1}", "RegularCustomerFingerTag", 3);
				if(!G.MainContext.IsExistUsedTag(tag)) {
					for(int i = 1; i <= 3; ++i) {
						tag = (string.Format("{0}{1}", "RegularCustomerFingerTag", i));
						if(G.MainContext.IsExistUsedTag(tag)) continue;
						// Only the first unused tag is tried. It is recorded only if the finger
						// actually appeared, which does not happen when the finger is already
						// visible.
						if(ShowRegularCustomerFingerImage()) {
							G.MainContext.AddUsedTag(tag);
						}
						
						break;
					}
				}
			}
			else {
				HideRegularCustomerFingerImage();
			}
		}
		
		private bool ShowRegularCustomerFingerImage()
		{
			// Returns false when the finger is already visible, so the caller does not use up a
			// tag.
			if(regularCustomerFinger.gameObject.activeSelf)
				return false;
			
			regularCustomerFinger.gameObject.SetActive(true);
			TweenHelper.PlayShow(regularCustomerFinger);
			
			// The sequence targets the finger so that DOKill on the finger stops it. Each loop
			// waits 1 s and then wiggles left and right by 10 twice, ending where it started.
			DOTween.Sequence().SetTarget(regularCustomerFinger).SetLoops(-1)
				.AppendInterval(1.0f)
				.Append(regularCustomerFinger.DOLocalMoveX(-10.0f, 0.2f).SetRelative())
				.Append(regularCustomerFinger.DOLocalMoveX( 10.0f, 0.2f).SetRelative())
				.AppendInterval(0.1f)
				.Append(regularCustomerFinger.DOLocalMoveX(-10.0f, 0.2f).SetRelative())
				.Append(regularCustomerFinger.DOLocalMoveX( 10.0f, 0.2f).SetRelative());
			
			return true;
		}
		
		private void HideRegularCustomerFingerImage()
		{
			if(!regularCustomerFinger.gameObject.activeSelf)
				return;
			
			// Completes and kills the finger's tweens, including the endless wiggle loop. The
			// object is deactivated after 0.5 s, leaving time for the hide animation.
			regularCustomerFinger.DOKill(true);
			TweenHelper.PlayHide(regularCustomerFinger);
			
			DOTween.Sequence()
				.AppendInterval(0.5f)
				.AppendCallback(() => regularCustomerFinger.gameObject.SetActive(false));
		}
		
		// GPGS Button
		private void UpdateGPGSMenu()
		{
			// Runs on each social connect. It disables the leaderboard button while the account
			// hash does not match the stored one.
			gpgsLeaderboardButton.interactable = !IsNotMatchGPGSId;
		}
	}
}
