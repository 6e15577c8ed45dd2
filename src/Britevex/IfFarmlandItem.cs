/*
 * Drives one farmland's card in the farm screen. The plot side shows either build or upgrade
 * progress with speed-up buttons, or production progress with storage bars. The market side shows
 * a dealer or a regular customer with the current sale price and the sell buttons. Awake caches
 * every child widget by path, Setup binds the card to a Farmland with its work data, warehouse and
 * state-change event, and UpdateFarmlandItem redraws texts, bars and customer panels from that
 * state; it uses Time.deltaTime, so it expects a per-frame call. Button handlers and game events
 * change the shared model through G.MainContext and leave the redraw to the next update, while ad
 * rewards arrive later in callbacks that look the farmland up again by id.
 */
using System;
using System.Text;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
	/// <summary>
	/// Setup must run before UpdateFarmlandItem or any button handler. They all read farmland,
	/// farmlandData, workData and warehouse, which stay null until Setup assigns them.
	/// </summary>
	public class IfFarmlandItem : Windler
	{
		/// <summary>
		/// The dealer prefab is instantiated once in Awake and again each time the regular customer
		/// leaves. The customer prefab is instantiated each time a regular customer appears.
		/// </summary>
		public GameObject MarketDealerPrefab;
		public GameObject RegularCustomerPrefab;

		/// <summary>
		/// Assigned only through SetPage and exposed read-only as Page; no code in this class reads
		/// it otherwise.
		/// </summary>
		int page;

		Button reduceBuildADButton;
		Image reduceBuildADIconImage;
		Image reduceBuildADLoadingImage;
		TextLocalizer reduceBuildADText;
		Button reduceBuildGemButton;
		TextLocalizer reduceBuildGemText;
		GameObject reduceDebuffGo;
		Button reduceDebuffADButton;
		Image reduceDebuffADLoadingImage;
		TextLocalizer reduceDebuffADText;
		TextLocalizer reduceDebuffGemText;

		GameObject farmlandBuildGo;
		GameObject farmlandWorkingGo;
		SkeletonGraphic buildBackFence;
		Image farmlandImage;
		SkeletonGraphic buildFrontFence;
		SkeletonGraphic buildSaw;
		TextLocalizer buildProductLevelText;
		TextLocalizer buildProductNameText;
		Slider buildProgressBar;
		TextLocalizer buildProgressTimeText;
		TextLocalizer workProductLevelText;
		TextLocalizer workProductNameText;
		Slider workProgressBar;
		TextLocalizer workProgressTimeText;
		RawImage workProgressFillPatternImage;
		Image boxImage;
		Transform storageProgressBar;
		Slider spoilProgressBar;
		RectTransform spoilHandleRt;
		TextLocalizer spoilTagValueText;
		Slider freshProgressBar;
		RectTransform freshHandleRt;
		TextLocalizer freshTagValueText;
		TextLocalizer maxStorageText;

		GameObject marketBuildGo;
		GameObject marketWorkingGo;
		GameObject dealerGo;
		FarmlandMarketDealerUi marketDealerUi;
		GameObject customerGo;
		FarmlandRegularCustomerUi regularCustomerUi;
		Button sellEachButton;
		Text sellEachText;
		Text sellEachCountText;
		Button sellAllButton;
		Text sellAllText;
		Text sellAllCountText;

		/// <summary>
		/// These are assigned together by Setup. workData is the object whose OnStateChanged this
		/// card subscribes to, so the same reference must be unsubscribed in Setup and OnDestroy.
		/// </summary>
		Farmland farmland;
		FarmlandData farmlandData;
		Farmland.WorkData workData;
		Warehouse warehouse;
		/// <summary>
		/// Holds the cleaner panel while the farmland's cleaner customer is appearing, and is null
		/// when no such panel exists.
		/// </summary>
		FarmlandCleanerCustomer currentCleaner;
		/// <summary>
		/// Tracks which market panel is showing; it is true once the regular-customer panel has
		/// replaced the dealer. It starts false to match the dealer panel built in Awake.
		/// </summary>
		bool isRegularCustomerAppear;

		/// <summary>
		/// These are the last targets sent to the bar tweens. A new tween starts only when a
		/// freshly computed value differs, and Setup resets them to 0 so a rebound card animates
		/// from empty.
		/// </summary>
		float buildProgressValue;
		float workProgressValue;
		float spoilProgressValue;
		float freshProgressValue;
		/// <summary>
		/// Holds the last variation percent written to a compare text. The dealer and customer
		/// panels share it, so the text is reformatted only when the value changes.
		/// </summary>
		float pricePercent;
		/// <summary>
		/// Playback speed for the saw animation. SetBuildSawTimeScale raises it and each update
		/// eases it back to 1.
		/// </summary>
		float buildSawTimeScale = 1f;
		/// <summary>
		/// Recomputed on every update in Build or Upgrade state; the speed-up buttons read the
		/// latest values when clicked.
		/// </summary>
		int reduceBuildSec;
		int reduceBuildGem;
		/// <summary>
		/// Number of units the sell-each button sells, recalculated from the warehouse count on
		/// every update.
		/// </summary>
		int eachCount;
		/// <summary>
		/// Fees for discarding spoiled stock. They are fixed when the cleaner panel is created and
		/// charged by that panel's money and gem buttons.
		/// </summary>
		decimal spoilMoneyFee;
		int spoilGemFee;

		/// <summary>
		/// Looping rainbow colour effect on the regular customer's price texts while a jackpot is
		/// pending; null when it is not running.
		/// </summary>
		Sequence jackpotPriceFxSequence;

		/// <summary>
		/// These looping tweens are kept so each is started only once and can be killed later; null
		/// means the tween is not running.
		/// </summary>
		Tween workProgressBarMaxLevelTween;
		Tween storageProgressBarTween;

		public Farmland Farmland { get { return farmland; } }
		public int Page { get { return page; } }
		/// <summary>
		/// Child transform named CoinOutSpot, found in Awake.
		/// </summary>
		public Transform CoinOutSpot { get; protected set; }

		protected override void Awake()
		{
			base.Awake();

			// Widgets are looked up by fixed hierarchy paths. If a child is renamed, Find returns
			// null and the GetComponent call that follows throws.
			reduceBuildADButton = transform.Find("Farmland/Build/ReduceBuild/ADButton").GetComponent<Button>();
			reduceBuildADButton.onClick.AddListener(OnClickReduceBuildADButton);
			reduceBuildADIconImage = transform.Find("Farmland/Build/ReduceBuild/ADButton/Image").GetComponent<Image>();
			reduceBuildADLoadingImage = transform.Find("Farmland/Build/ReduceBuild/ADButton/LoadingImage").GetComponent<Image>();
			reduceBuildADText = transform.Find("Farmland/Build/ReduceBuild/ADButton/Text").GetComponent<TextLocalizer>();
			reduceBuildGemButton = transform.Find("Farmland/Build/ReduceBuild/GemButton").GetComponent<Button>();
			reduceBuildGemButton.onClick.AddListener(OnClickReduceBuildGemButton);
			reduceBuildGemText = transform.Find("Farmland/Build/ReduceBuild/GemButton/Text").GetComponent<TextLocalizer>();

			reduceDebuffGo = transform.Find("Farmland/Working/ReduceDebuff").gameObject;
			reduceDebuffADButton = transform.Find("Farmland/Working/ReduceDebuff/ADButton").GetComponent<Button>();
			reduceDebuffADButton.onClick.AddListener(OnClickReduceDebuffADButton);
			reduceDebuffADLoadingImage = transform.Find("Farmland/Working/ReduceDebuff/ADButton/LoadingImage").GetComponent<Image>();
			reduceDebuffADText = transform.Find("Farmland/Working/ReduceDebuff/ADButton/Text").GetComponent<TextLocalizer>();
			Button reduceDebuffGemButton = transform.Find("Farmland/Working/ReduceDebuff/GemButton").GetComponent<Button>();
			reduceDebuffGemButton.onClick.AddListener(OnClickReduceDebuffGemButton);
			reduceDebuffGemText = transform.Find("Farmland/Working/ReduceDebuff/GemButton/Text").GetComponent<TextLocalizer>();

			farmlandBuildGo = transform.Find("Farmland/Build").gameObject;
			farmlandWorkingGo = transform.Find("Farmland/Working").gameObject;
			buildBackFence = transform.Find("Farmland/Ground/BuildBackFence").GetComponent<SkeletonGraphic>();
			farmlandImage = transform.Find("Farmland/Ground/FarmlandImage").GetComponent<Image>();
			buildFrontFence = transform.Find("Farmland/Ground/BuildFrontFence").GetComponent<SkeletonGraphic>();
			buildSaw = transform.Find("Farmland/Ground/BuildSaw").GetComponent<SkeletonGraphic>();
			buildProductLevelText = transform.Find("Farmland/Build/ProductLevelText").GetComponent<TextLocalizer>();
			// For Arabic the separate Arabic name text is used and the regular one is hidden, and
			// the reverse otherwise, so exactly one name text is active in each section.
			if (G.MainContext.Language == Language.Arabic)
			{
				buildProductNameText = transform.Find("Farmland/Build/ArabicProductNameText").GetComponent<TextLocalizer>();
				buildProductNameText.gameObject.SetActive(true);
				transform.Find("Farmland/Build/ProductNameText").gameObject.SetActive(false);
			}
			else
			{
				buildProductNameText = transform.Find("Farmland/Build/ProductNameText").GetComponent<TextLocalizer>();
				buildProductNameText.gameObject.SetActive(true);
				transform.Find("Farmland/Build/ArabicProductNameText").gameObject.SetActive(false);
			}
			buildProgressBar = transform.Find("Farmland/Build/BuildProgressBar").GetComponent<Slider>();
			buildProgressTimeText = buildProgressBar.transform.Find("TimeText").GetComponent<TextLocalizer>();
			workProductLevelText = transform.Find("Farmland/Working/ProductLevelText").GetComponent<TextLocalizer>();

			if (G.MainContext.Language == Language.Arabic)
			{
				workProductNameText = transform.Find("Farmland/Working/ArabicProductNameText").GetComponent<TextLocalizer>();
				workProductNameText.gameObject.SetActive(true);
				transform.Find("Farmland/Working/ProductNameText").gameObject.SetActive(false);
			}
			else
			{
				workProductNameText = transform.Find("Farmland/Working/ProductNameText").GetComponent<TextLocalizer>();
				workProductNameText.gameObject.SetActive(true);
				transform.Find("Farmland/Working/ArabicProductNameText").gameObject.SetActive(false);
			}
			workProgressBar = transform.Find("Farmland/Working/WorkProgressBar").GetComponent<Slider>();
			workProgressTimeText = workProgressBar.transform.Find("TimeText").GetComponent<TextLocalizer>();
			// This pattern overlay is shown only at max level, where its uvRect is scrolled to
			// animate the full bar.
			workProgressFillPatternImage = workProgressBar.transform.Find("Fill Area/Fill/Pattern").GetComponent<RawImage>();
			boxImage = transform.Find("Farmland/Working/BoxImage").GetComponent<Image>();
			// This container is pulsed while the warehouse is full; its two sliders and two
			// handles are drawn on top of each other.
			storageProgressBar = transform.Find("Farmland/Working/StorageProgressBar");
			spoilProgressBar = storageProgressBar.Find("Spoil").GetComponent<Slider>();
			spoilHandleRt = storageProgressBar.Find("SpoilHandle").GetComponent<RectTransform>();
			spoilTagValueText = spoilHandleRt.Find("Tag/ValueText").GetComponent<TextLocalizer>();
			freshProgressBar = storageProgressBar.Find("Fresh").GetComponent<Slider>();
			freshHandleRt = storageProgressBar.Find("FreshHandle").GetComponent<RectTransform>();
			freshTagValueText = freshHandleRt.Find("Tag/ValueText").GetComponent<TextLocalizer>();
			maxStorageText = storageProgressBar.Find("Max/Tag/ValueText").GetComponent<TextLocalizer>();

			marketBuildGo = transform.Find("Market/Build").gameObject;
			marketWorkingGo = transform.Find("Market/Working").gameObject;
			dealerGo = transform.Find("Market/Working/Dealer").gameObject;
			customerGo = transform.Find("Market/Working/Customer").gameObject;
			sellEachButton = transform.Find("Market/Working/SellEachButton").GetComponent<Button>();
			sellEachButton.onClick.AddListener(OnClickSellEachButton);
			sellEachText = sellEachButton.transform.Find("SellText").GetComponent<Text>();
			sellEachCountText = sellEachButton.transform.Find("CountText").GetComponent<Text>();
			sellAllButton = transform.Find("Market/Working/SellAllButton").GetComponent<Button>();
			sellAllButton.onClick.AddListener(OnClickSellAllButton);
			sellAllText = sellAllButton.transform.Find("SellText").GetComponent<Text>();
			sellAllCountText = sellAllButton.transform.Find("CountText").GetComponent<Text>();

			// The dealer panel exists from the start. The regular-customer panel is created only
			// when that customer appears.
			marketDealerUi = new FarmlandMarketDealerUi();
			regularCustomerUi = new FarmlandRegularCustomerUi();
			marketDealerUi.Create(MarketDealerPrefab);
			marketDealerUi.SetParent(dealerGo);
			CoinOutSpot = transform.Find("CoinOutSpot");
			// The toggle is wired only in non-release builds, but UpdateFarmlandItem looks up
			// DebugButton/Text on every update, so that child must exist in every build.
			if (G.IsRelease == false)
			{
				transform.Find("DebugButton").GetComponent<Button>().onClick.AddListener(delegate()
				{
					GameObject debugTextGo = transform.Find("DebugButton/Text").GetComponent<Text>().gameObject;
					debugTextGo.SetActive(!debugTextGo.activeSelf);
				});
			}
		}

		void OnEnable()
		{
			// Handlers are registered only while the card is enabled, and OnDisable removes them
			// with the same delegates.
			G.GameEventSystem.RegisterHandler(typeof(GeUpgradeFarmland), OnGeUpgradeFarmland);
			G.GameEventSystem.RegisterHandler(typeof(GeProductHarvested), OnGeProductHarvested);
			G.GameEventSystem.RegisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);
			G.GameEventSystem.RegisterHandler(typeof(GeRegularCustomerNotify), OnGeRegularCustomerNotify);
		}

		void OnDisable()
		{
			G.GameEventSystem.UnregisterHandler(typeof(GeUpgradeFarmland), OnGeUpgradeFarmland);
			G.GameEventSystem.UnregisterHandler(typeof(GeProductHarvested), OnGeProductHarvested);
			G.GameEventSystem.UnregisterHandler(typeof(GeGameDataLoadFinished), OnGeGameDataLoadFinished);
			G.GameEventSystem.UnregisterHandler(typeof(GeRegularCustomerNotify), OnGeRegularCustomerNotify);

			// Infinite-loop tweens are killed and set to null here, so the next update recreates
			// them once the card is active again.
			if (storageProgressBarTween != null)
			{
				storageProgressBarTween.Kill();
				storageProgressBarTween = null;
			}
			if (workProgressBarMaxLevelTween != null)
			{
				workProgressBarMaxLevelTween.Kill();
				workProgressBarMaxLevelTween = null;
			}
			if (jackpotPriceFxSequence != null)
			{
				jackpotPriceFxSequence.Kill();
				jackpotPriceFxSequence = null;
			}
		}

		protected override void OnDestroy()
		{
			// Removes the state-change handler so the work data stops calling into a destroyed
			// card.
			if (workData != null)
			{
				workData.OnStateChanged -= OnFarmlandWorkStateChanged;
			}
			base.OnDestroy();
		}

		void OnGeUpgradeFarmland(GameEvent arg)
		{
			GeUpgradeFarmland e = arg as GeUpgradeFarmland;
			// Only an event for the bound farmland, matched by data id, refreshes the level, name
			// and max-storage texts.
			if (farmland.FarmlandData.Id == e.Farmland.FarmlandData.Id)
			{
				SetFarmlandInfo();
			}
		}

		void OnGeProductHarvested(GameEvent arg)
		{
			GeProductHarvested e = arg as GeProductHarvested;
			// Reacts only when the bound farmland is also the farmland currently selected in the
			// main context.
			if (G.MainContext.CurrentFarmland != e.Farmland || Farmland != e.Farmland)
			{
				return;
			}
			// Any running shake is killed and the scale reset first, so back-to-back harvests
			// restart from normal size instead of stacking.
			boxImage.transform.DOKill();
			boxImage.transform.localScale = Vector3.one;
			boxImage.transform.DOShakeScale(1f, new Vector3(0.3f, 0.3f), 10, 90f);
			G.SoundManager.Play("productStack");
		}

		void OnGeRegularCustomerNotify(GameEvent arg)
		{
			GeRegularCustomerNotify e = arg as GeRegularCustomerNotify;
			if (e.Farmland != farmland)
			{
				return;
			}
			// Passing false swaps the panels with the animated transition, because the customer
			// comes or goes during play.
			SetRegularCustomerUi(farmland.GetRegularCustomer(), false);
		}

		void OnGeGameDataLoadFinished(GameEvent arg)
		{
			// After data loads, the market panel is switched without animation to match the loaded
			// regular customer.
			SetRegularCustomerUi(farmland.GetRegularCustomer(), true);
		}

		#region Button Handlers

		void OnClickReduceBuildADButton()
		{
			// Returns early when the network check shows its dialog, so no placement is requested.
			if (IfNetworkCheckDialog.ShowNetworkCheckDialog())
			{
				return;
			}

			reduceBuildADLoadingImage.gameObject.SetActive(true);
			// The loading icon spins endlessly, one relative -360 degree linear turn per second,
			// until the callback hides it and kills the tween.
			reduceBuildADLoadingImage.transform
				.DOLocalRotate(new Vector3(0f, 0f, -360f), 1f, RotateMode.Fast)
				.SetRelative(true)
				.SetLoops(-1)
				.SetEase(Ease.Linear);

			// Only the id is captured. The callback fetches the farmland again because the card
			// can be set up for another farmland while the ad plays.
			int farmlandId = farmland.FarmlandData.Id;
			Action<bool> callback = delegate(bool isShownVideo)
			{
				reduceBuildADLoadingImage.gameObject.SetActive(false);
				reduceBuildADLoadingImage.transform.DOKill();
				// The reward applies only if the video was shown. Elapsed build time grows by the
				// reduceBuildSec field's value at callback time, and the ad count rises even when
				// the farmland lookup fails.
				if (isShownVideo)
				{
					Farmland targetFarmland = G.MainContext.GetFarmland(farmlandId);
					if (targetFarmland != null)
						targetFarmland.GetWorkData().BuildTimeSpanSecond += reduceBuildSec;
					else
						G.ExternalServiceManager.Logger.ErrorFormat("Farmland is null on PlacementType.Construction callback");

					G.MainContext.IncAdShownCount(PlacementType.Construction);
				}
			};
			G.ExternalServiceManager.ShowPlacement(PlacementType.Construction, callback);
		}

		void OnClickReduceBuildGemButton()
		{
			// The check uses reduceBuildGem from the latest update, which is also the value
			// charged below.
			if (G.MainContext.GetGem() < reduceBuildGem)
			{
				IfConfirmDialog.ShowConfirmDialog(
					"#sb(Confirm)",
					"#sb(NotEnoughGem1)",
					"#sb(OK)", null
				);
				return;
			}

			// Setting elapsed time to the full build duration finishes the build. The gems are
			// deducted only after that.
			int buildSec = GameCalculator.CalcFarmlandBuildSecond(farmlandData, farmland.BuildLevel);
			workData.BuildTimeSpanSecond = buildSec;

			G.MainContext.DecGem(reduceBuildGem, true, MoneyChangeReason.ReduceBuildGem);
		}

		void OnClickReduceDebuffADButton()
		{
			if (IfNetworkCheckDialog.ShowNetworkCheckDialog())
			{
				return;
			}

			reduceDebuffADLoadingImage.gameObject.SetActive(true);
			reduceDebuffADLoadingImage.transform
				.DOLocalRotate(new Vector3(0f, 0f, -360f), 1f, RotateMode.Fast)
				.SetRelative(true)
				.SetLoops(-1)
				.SetEase(Ease.Linear);

			Action<bool> callback = delegate(bool isShownVideo)
			{
				reduceDebuffADLoadingImage.gameObject.SetActive(false);
				reduceDebuffADLoadingImage.transform.DOKill();
				if (isShownVideo)
				{
					Buff buff = G.MainContext.GetBuff();
					// If the buff ended while the video played, the time reduction is skipped but
					// the ad is still counted.
					if (buff.IsActive)
					{
						buff.ElapsedTime += GameCalculator.CalcAutoElapsedBuffTime(buff.RemainTime);
					}
					G.MainContext.IncAdShownCount(PlacementType.DebuffContinue);
				}
			};
			G.ExternalServiceManager.ShowPlacement(PlacementType.DebuffContinue, callback);
		}

		void OnClickReduceDebuffGemButton()
		{
			Buff buff = G.MainContext.GetBuff();
			if (!buff.IsActive)
			{
				return;
			}

			// The cost is recomputed from the remaining time at click time instead of being taken
			// from the displayed text.
			int gemCount = GameCalculator.CalcDebuffGemCount(buff.RemainTime);
			if (G.MainContext.GetGem() < gemCount)
			{
				IfConfirmDialog.ShowConfirmDialog(
					"#sb(Confirm)",
					"#sb(NotEnoughGem1)",
					"#sb(OK)", null
				);
				return;
			}

			// Making elapsed time equal the duration ends the buff at once.
			buff.ElapsedTime = buff.Duration;
			G.MainContext.DecGem(gemCount, true, MoneyChangeReason.ReduceDebuffGem);
		}

		void OnClickSellEachButton()
		{
			// eachCount is 0 when storage is empty, so the click does nothing.
			if (eachCount == 0)
			{
				return;
			}

			decimal obtainedMoney;
			if (G.MainContext.SellProduct(farmland, eachCount, out obtainedMoney) == false)
			{
				IfConfirmDialog.ShowConfirmDialog(
					"#sb(Confirm)",
					"#sb(FailedEachSell)",
					"#sb(OK)", null
				);
			}

			// The click animation and sound play whether or not the sale succeeded.
			TweenHelper.PlayClick(sellEachButton);
			G.SoundManager.Play("button");
		}

		void OnClickSellAllButton()
		{
			// Sells the whole current warehouse count in one call.
			int count = warehouse.CurrentCount;
			if (count == 0)
			{
				return;
			}

			decimal obtainedMoney;
			var regularCustomer = farmland.GetRegularCustomer();
			// A pending jackpot sets IsJackpotOrReserved before the sale. The refund-customer
			// check below requires that flag to be false, so a jackpot sale brings no refund
			// customer.
			if (regularCustomer.JackpotBuffId != 0)
			{
				G.MainContext.IsJackpotOrReserved = true;
			}
			if (G.MainContext.SellProduct(farmland, count, out obtainedMoney))
			{
				// 튜토리얼상태에서는 레귤러 이벤트를 비활성화
				if (G.MainContext.IsTutorial != true)
				{
					// The price variation counts only while the regular customer is present;
					// otherwise 0 is passed to the refund-customer check.
					float variationPercent = 0f;
					if (regularCustomer.IsAppear)
					{
						variationPercent = regularCustomer.VariationPercent;
					}
					// 환불 손님은 귀찮게 계속 나오지 않는 한 현재 한번에 한명만 나온다
					if (GameConst.Data.IsRefundCutomerAppearable(variationPercent) && G.MainContext.IsJackpotOrReserved == false)
					{
						// A new refund customer is set up only when none is currently appearing.
						RefundCustomer refundCustomer = G.MainContext.GetRefundCustomer();
						if (!refundCustomer.IsAppear)
						{
							refundCustomer.IsAppear = true;
							refundCustomer.DataId = CustomerData.Table.PickRandomForRefundId();
							// The refund is the money just obtained times a random factor between
							// F0 and F1, rounded. For example, 1000 obtained with a factor of 0.25
							// gives 250.
							refundCustomer.Money = decimal.Round(obtainedMoney * (decimal)UnityEngine.Random.Range(refundCustomer.Data.F0, refundCustomer.Data.F1));
							// OnExit clears the appearance flag so a later sale can bring another
							// refund customer.
							refundCustomer.OnExit = delegate ()
							{
								refundCustomer.IsAppear = false;
							};
							G.MainContext.IncAchievementValue(AchievementType.CustomerAppear);
						}
					}

					if (regularCustomer.JackpotBuffId != 0)
					{
						// The buff id is read and cleared before the buff is attached, so each
						// jackpot is used once. The reservation flag is cleared, the rainbow price
						// effect stops, and a 5-second jackpot effect with blind is triggered.
						int buffId = regularCustomer.JackpotBuffId;
						regularCustomer.JackpotBuffId = 0;
						G.MainContext.IsJackpotOrReserved = false;

						if (jackpotPriceFxSequence != null)
						{
							jackpotPriceFxSequence.Kill();
							jackpotPriceFxSequence = null;
						}
						G.GameEventSystem.TriggerEvent(new GePlaySpecialFx() { ShowBlind = true, FxType = SpecialFxType.Jackpot, Duration = 5f });
						G.MainContext.AttachJackpotBuff(buffId);
						G.MainContext.IncAchievementValue(AchievementType.Jackpot);
					}
				}
			}
			else
			{
				// A failed sale clears the reservation flag, so no jackpot stays marked for a sale
				// that did not happen.
				G.MainContext.IsJackpotOrReserved = false;

				IfConfirmDialog.ShowConfirmDialog(
					"#sb(Confirm)",
					"#sb(FailedAllSell)",
					"#sb(OK)", null
				);
			}
			TweenHelper.PlayClick(sellAllButton);
			G.SoundManager.Play("button");
		}

		void OnClickCleanerMoneyButton()
		{
			// Clicks after the cleaner has left are ignored.
			CleanerCustomer cleaner = farmland.GetCleanerCustomer();
			if (!cleaner.IsAppear)
			{
				return;
			}

			// Compares ready money against the fee fixed when the cleaner panel was created.
			if (G.MainContext.GetReadyMoney() < spoilMoneyFee)
			{
				IfConfirmDialog.ShowConfirmDialog(
					"#sb(Confirm)",
					"#sb(NeedMoreCash)",
					"#sb(OK)", null
				);
				return;
			}

			// The money path passes true and the gem path passes false to ReviveSpoilProduct. The
			// cleaner leaves only when the revive succeeds.
			if (G.MainContext.ReviveSpoilProduct(farmland, true) == false)
			{
				IfConfirmDialog.ShowConfirmDialog(
					"#sb(Confirm)",
					"#sb(FailedSpoilProductDiscard)",
					"#sb(OK)", null
				);
				return;
			}

			cleaner.OnExit();
		}

		void OnClickCleanerVideoButton()
		{
			if (IfNetworkCheckDialog.ShowNetworkCheckDialog())
			{
				return;
			}

			// Checked before the ad is shown, so no video plays for a cleaner who has already
			// left.
			CleanerCustomer cleaner = farmland.GetCleanerCustomer();
			if (!cleaner.IsAppear)
			{
				return;
			}

			int farmlandId = farmland.FarmlandData.Id;
			Action<bool> callback = delegate(bool isShownVideo)
			{
				if (isShownVideo)
				{
					Farmland targetFarmland = G.MainContext.GetFarmland(farmlandId);
					if (targetFarmland != null)
					{
						if (G.MainContext.ReviveSpoilProduct(targetFarmland) == false)
						{
							IfConfirmDialog.ShowConfirmDialog(
								"#sb(Confirm)",
								"#sb(FailedSpoilProductDiscard)",
								"#sb(OK)", null);
						}
						else
						{
							targetFarmland.GetCleanerCustomer().OnExit();
						}
					}
					else
						G.ExternalServiceManager.Logger.ErrorFormat("Farmland is null on PlacementType.Cleaner callback");

					G.MainContext.IncAdShownCount(PlacementType.Cleaner);
				}
			};
			G.ExternalServiceManager.ShowPlacement(PlacementType.Cleaner, callback);
		}

		void OnClickCleanerGemButton()
		{
			// The gem path mirrors the money path: it checks presence, then the gem fee fixed at
			// panel creation, then revives with false.
			CleanerCustomer cleaner = farmland.GetCleanerCustomer();
			if (!cleaner.IsAppear)
			{
				return;
			}

			if (G.MainContext.GetGem() < spoilGemFee)
			{
				IfConfirmDialog.ShowConfirmDialog(
					"#sb(Confirm)",
					"#sb(NotEnoughGem1)",
					"#sb(OK)", null
				);
				return;
			}

			if (G.MainContext.ReviveSpoilProduct(farmland, false) == false)
			{
				IfConfirmDialog.ShowConfirmDialog(
					"#sb(Confirm)",
					"#sb(FailedSpoilProductDiscard)",
					"#sb(OK)", null
				);
				return;
			}

			cleaner.OnExit();
		}

		#endregion

		public void SetPage(int page)
		{
			this.page = page;
		}

		public void Setup(Farmland farmland)
		{
			// Unsubscribes from the previous farmland's work data, so reusing the card for another
			// farmland leaves no stale handler.
			if (workData != null)
			{
				workData.OnStateChanged -= OnFarmlandWorkStateChanged;
			}
			this.farmland = farmland;
			farmlandData = farmland.FarmlandData;
			workData = farmland.GetWorkData();
			warehouse = farmland.GetWarehouse();

			SetFarmlandInfo();

			// Resetting the cached values to 0 together with the bars makes the next update start
			// fresh tweens for every bar that is not empty.
			buildProgressValue = 0f;
			buildProgressBar.value = 0f;
			workProgressValue = 0f;
			workProgressBar.value = 0f;
			spoilProgressValue = 0f;
			spoilProgressBar.value = 0f;
			freshProgressValue = 0f;
			freshProgressBar.value = 0f;
			buildProgressTimeText.Text = string.Empty;
			workProgressTimeText.Text = string.Empty;
			spoilTagValueText.Text = "0";
			freshTagValueText.Text = "0";
			// Clears the fence animations and hides the saw; the state handling below turns on
			// what the current state needs.
			buildBackFence.AnimationName = string.Empty;
			buildFrontFence.AnimationName = string.Empty;
			buildSaw.gameObject.SetActive(false);

			// Subscribes first, then applies the current state with old and new equal. That sets
			// visibility and sound without the smoke or image load that real transitions trigger.
			workData.OnStateChanged += OnFarmlandWorkStateChanged;

			// 초기 상태 문지기 역할
			OnFarmlandWorkStateChanged(workData.State, workData.State);

			// In Build state the plot image is left unset; SetVisibleByWorkState loads it on the
			// later Build-to-Working change. In Upgrade state it loads here straight away.
			if (workData.State != Farmland.WorkState.Build)
			{
				SetFarmlandImage();
			}
		}

		void SetFarmlandInfo()
		{
			// Names are passed as #sb(...) keys for the localizer. The level text is formatted by
			// StringBag with the visual level and that name key.
			buildProductLevelText.Text = G.StringBag.TranslateFormat(
				"#sb(Level_d)", farmland.VisualLevel, string.Format("#sb({0})", farmlandData.Name));
			buildProductNameText.Text = string.Format("#sb({0})", farmlandData.Name);
			workProductLevelText.Text = G.StringBag.TranslateFormat(
				"#sb(Level_d)", farmland.VisualLevel, string.Format("#sb({0})", farmlandData.Name));
			workProductNameText.Text = string.Format("#sb({0})", farmlandData.Name);
			// The max-storage tag is refreshed here as well, so an upgrade event also updates the
			// shown capacity.
			maxStorageText.Text = warehouse.StorageSize.ToString();
		}

		public void UpdateFarmlandItem()
		{
			// Runs every frame. The per-state part handles one state; the storage, market, cleaner
			// and debuff parts below run for every state.
			Farmland.WorkState state = workData.State;

			switch (state)
			{
				case Farmland.WorkState.Build:
				case Farmland.WorkState.Upgrade:
					// Remaining seconds are the full build time for the build level minus the
					// elapsed build time.
					int buildSecond = GameCalculator.CalcFarmlandBuildSecond(farmlandData, farmland.BuildLevel);
					float remainSecond = buildSecond - workData.BuildTimeSpanSecond;
					// 할인 시간이 3분 이하면 광고 할인 버튼 비활성화
					bool isBuildAdButtonAvailable = remainSecond > 180;
					// The button is also disabled while a user-initiated placement is in progress.
					// For example, 600 s remaining enables it and offers 180 s off, while 150 s
					// remaining shows Closed at half icon alpha.
					reduceBuildADButton.interactable = isBuildAdButtonAvailable && G.Esm.IsProcessingShowUserInitiatedPlacement==false;
					Color reduceBuildADIconImageColor = reduceBuildADIconImage.color;
					reduceBuildADIconImageColor.a = (isBuildAdButtonAvailable) ? 1f : 0.5f;
					reduceBuildADIconImage.color = reduceBuildADIconImageColor;
					reduceBuildSec = Mathf.RoundToInt(remainSecond * 0.3f);	// 남은시간의 30%
					// The reduction is built as a negative TimeSpan so it reads as time taken off.
					reduceBuildADText.Text = (isBuildAdButtonAvailable)
						? StringHelper.TimeSpanToString(new TimeSpan(0, 0, -reduceBuildSec))
						: "#sb(Closed)";
					reduceBuildGem = GameCalculator.CalcFarmlandBuildCostGem(remainSecond);
					reduceBuildGemText.Text = reduceBuildGem.ToString();

					// The bar and time text change only when the progress fraction changes, using
					// a 0.1 s linear tween. The time rounds up and never goes below zero, so 12.2
					// s left shows 13 s.
					float newBuildProgressValue = workData.BuildTimeSpanSecond / buildSecond;
					if (buildProgressValue != newBuildProgressValue)
					{
						buildProgressValue = newBuildProgressValue;
						buildProgressTimeText.Text = StringHelper.TimeSpanToString(
							new TimeSpan(0, 0, Mathf.Max((int)Mathf.Ceil(buildSecond - workData.BuildTimeSpanSecond), 0)));
						DOTween.To(
							() => buildProgressBar.value,
							delegate(float v)
							{
								buildProgressBar.value = v;
							},
							buildProgressValue,
							0.1f
						)
						.SetEase(Ease.Linear);
					}

					// The saw speed eases toward 1 at a rate of deltaTime times 10 and snaps to 1
					// below 1.1. For example, 3 at deltaTime 0.016 becomes 3 - 2 * 0.16 = 2.68.
					if (buildSawTimeScale > 1f)
					{
						buildSawTimeScale = Mathf.Lerp(buildSawTimeScale, 1f, Time.deltaTime * 10f);
						if (buildSawTimeScale < 1.1f)
						{
							buildSawTimeScale = 1f;
						}
						buildSaw.timeScale = buildSawTimeScale;
					}
					break;

				case Farmland.WorkState.Working:
					// Gets the production cycle length for the current level; the time text shows
					// it minus elapsed production time, rounded up and clamped at 0.
					float newWorkGauge = GameCalculator.CalcProductSecond(farmlandData, farmland.CurrentLevel);
					workProgressTimeText.Text = StringHelper.TimeSpanToString(
						new TimeSpan(0, 0, Mathf.Max((int)Mathf.Ceil(newWorkGauge - workData.ProductTimeSpanSecond), 0)));
					// At max level the bar is held full with a scrolling pattern instead of
					// tracking production time.
					bool isMaxLevel = farmland.CurrentLevel == farmlandData.MaxLevel;
					workProgressFillPatternImage.gameObject.SetActive(isMaxLevel);
					if (isMaxLevel)
					{
						workProgressBar.value = 1f;

						if (workProgressBarMaxLevelTween == null)
						{
							// Scrolls the pattern's uvRect x to -2 over 1 s and loops forever. It
							// is created once and killed in OnDisable.
							Rect uvRect = workProgressFillPatternImage.uvRect;
							uvRect.x = -2f;
							workProgressBarMaxLevelTween = DOTween.To(
								() => workProgressFillPatternImage.uvRect,
								delegate (Rect rt)
								{
									workProgressFillPatternImage.uvRect = rt;
								},
								uvRect,
								1f
							)
							.SetEase(Ease.Linear)
							.SetLoops(-1);
						}
					}
					else
					{
						// SetTarget lets DOKill on the bar cancel an unfinished fill tween before
						// the next one starts.
						float newWorkProgressValue = workData.ProductTimeSpanSecond / newWorkGauge;
						if (workProgressValue != newWorkProgressValue)
						{
							workProgressValue = newWorkProgressValue;
							workProgressBar.DOKill();
							DOTween.To(
								() => workProgressBar.value,
								delegate(float v)
								{
									workProgressBar.value = v;
								},
								workProgressValue,
								0.1f
							)
							.SetTarget(workProgressBar)
							.SetEase(Ease.Linear);
						}
					}

					// Returning to Working stops the full-storage pulse and restores the
					// container's scale.
					if (storageProgressBarTween != null)
					{
						storageProgressBar.localScale = Vector3.one;
						storageProgressBarTween.Kill();
						storageProgressBarTween = null;
					}
					break;

				case Farmland.WorkState.WarehouseFull:
					float newFullGauge = GameCalculator.CalcProductSecond(farmlandData, farmland.CurrentLevel);
					// While the warehouse is full, production is stalled, so the bar reads empty
					// and the time shows a whole cycle.
					workProgressTimeText.Text = StringHelper.TimeSpanToString(
						new TimeSpan(0, 0, (int)Mathf.Ceil(newFullGauge)));
					workProgressBar.value = 0f;

					if (storageProgressBarTween == null)
					{
						// Pulses the storage container between scale 1 and 1.05 until Working
						// state or OnDisable kills it.
						storageProgressBarTween = storageProgressBar.DOScale(1.05f, 0.5f)
							.SetLoops(-1, LoopType.Yoyo);
					}
					break;
			}

			// The spoil bar shows the spoiled share of capacity, and the fresh bar shows all
			// stored items beneath it. For example, capacity 50 with 10 stored and 3 spoiled gives
			// a spoil bar of 0.06, a fresh bar of 0.2, and tags 3 and 7.
			int elementCount = warehouse.CurrentCount;
			int spoilCount = warehouse.SpoilCount;
			spoilTagValueText.Text = spoilCount.ToString();
			freshTagValueText.Text = (elementCount - spoilCount).ToString();

			float newSpoilProgressValue = spoilCount / (float)warehouse.StorageSize;
			if (spoilProgressValue != newSpoilProgressValue)
			{
				spoilProgressValue = newSpoilProgressValue;
				DOTween.To(
					() => spoilProgressBar.value,
					delegate(float v)
					{
						spoilProgressBar.value = v;
						// Each handle follows its bar value through its anchors, so the tag moves
						// with the fill during the 1 s bounce.
						spoilHandleRt.anchorMin = new Vector2(v, spoilHandleRt.anchorMin.y);
						spoilHandleRt.anchorMax = new Vector2(v, spoilHandleRt.anchorMax.y);
					},
					spoilProgressValue,
					1f
				)
				.SetEase(Ease.OutBounce);
			}

			float newFreshProgressValue = elementCount / (float)warehouse.StorageSize;
			if (freshProgressValue != newFreshProgressValue)
			{
				freshProgressValue = newFreshProgressValue;
				DOTween.To(
					() => freshProgressBar.value,
					delegate(float v)
					{
						freshProgressBar.value = v;
						freshHandleRt.anchorMin = new Vector2(v, freshHandleRt.anchorMin.y);
						freshHandleRt.anchorMax = new Vector2(v, freshHandleRt.anchorMax.y);
					},
					freshProgressValue,
					1f
				)
				.SetEase(Ease.OutBounce);
			}

			// The spoil tag is drawn on top when any stock is spoiled; otherwise the fresh tag is.
			if (spoilCount > 0)
			{
				spoilHandleRt.SetAsLastSibling();
			}
			else
			{
				freshHandleRt.SetAsLastSibling();
			}

			// Buttons and text colours change only on transitions. The sell-each button's
			// interactable flag stands in for both buttons.
			if (elementCount > 0)
			{
				if (sellEachButton.interactable == false)
				{
					sellAllButton.interactable = sellEachButton.interactable = true;
					sellEachText.color = sellAllText.color = sellEachCountText.color = sellAllCountText.color = Color.white;
				}
			}
			else
			{
				if (sellEachButton.interactable == true)
				{
					sellAllButton.interactable = sellEachButton.interactable = false;
					Color lightGray = Color.white * 0.8f;
					sellEachText.color = sellAllText.color = sellEachCountText.color = sellAllCountText.color = lightGray;
				}
			}

			// At 20 or more items, a tenth of the stock is kept to its leading digit. For example,
			// 357 gives 35 and then 30, 20 gives 2, and 1234 gives 123 and then 100. Below 20 it
			// is 1 when any item is stored.
			if (elementCount >= 20)
			{
				int valNum = elementCount / 10;
				int unit = (int)Mathf.Pow(10, valNum.ToString().Length - 1f);
				eachCount = valNum / unit * unit;
			}
			else
			{
				eachCount = elementCount > 0 ? 1 : 0;
			}

			// Skipped when the dealer UI has no remain-time text. Otherwise the customer countdown
			// is shown only while producing or full.
			if (marketDealerUi.RemainTimeText != null)
			{
				if (workData.State == Farmland.WorkState.Working ||
						workData.State == Farmland.WorkState.WarehouseFull)
				{
					marketDealerUi.RemainTimeText.gameObject.SetActive(true);
					marketDealerUi.RemainTimeText
						.Text = StringHelper.TimeSpanToString(new TimeSpan(0, 0, Mathf.RoundToInt(farmland.RemainCustomerAppearSecond)));
				}
				else
				{
					marketDealerUi.RemainTimeText.gameObject.SetActive(false);
				}
			}

			// Swaps panels without animation if the customer's presence changed, then refreshes
			// the prices every frame.
			var regularCustomer = farmland.GetRegularCustomer();
			SetRegularCustomerUi(regularCustomer, true);
			FillMarketDealerUiOrRegularCustomerUi(regularCustomer);

			// The cleaner panel is created once when the cleaner appears and destroyed when the
			// cleaner leaves. Fees are computed at creation from the default price and spoil
			// count, so the shown fee stays fixed while the panel lives.
			if (farmland.GetCleanerCustomer().IsAppear && currentCleaner == null)
			{
				spoilMoneyFee = GameCalculator.CalcDiscardSpoilProductMoneyFee(GameCalculator.CalcProductDefaultPrice(farmlandData, farmland.CurrentLevel), warehouse.SpoilCount);
				spoilGemFee = GameCalculator.CalcDiscardSpoilProductGemFee(spoilMoneyFee);
				currentCleaner = CreateCleanerCustomer(CustomerData.Table.Get(CustomerData.Table.PickRandomForCleanerId()));
				currentCleaner.CleanerMoneyButtonText.Text = StringHelper.NumberToUnitFormat(spoilMoneyFee);
				currentCleaner.CleanerGemButtonText.Text = spoilGemFee.ToString();
			}
			else if (!farmland.GetCleanerCustomer().IsAppear && currentCleaner != null)
			{
				ClearCleanerCustomer(currentCleaner);
				currentCleaner = null;
			}

			// The debuff panel shows only for an active debuff. Its ad button follows the same
			// over-180-seconds and no-pending-placement rule as the build button.
			Buff buff = G.MainContext.GetBuff();
			if (buff != null && buff.IsActive && buff.IsDebuff)
			{
				float remainTime = buff.RemainTime;
				bool reduceDebuffADButtonActivatable = remainTime > 180;
				reduceDebuffGo.SetActive(true);
				reduceDebuffADButton.interactable = reduceDebuffADButtonActivatable && G.Esm.IsProcessingShowUserInitiatedPlacement==false;
				reduceDebuffADText.Text = (reduceDebuffADButtonActivatable)
					? StringHelper.TimeSpanToString(new TimeSpan(0, 0, -GameCalculator.CalcAutoElapsedBuffTime(remainTime)))
					: "#sb(Closed)";
				reduceDebuffGemText.Text = GameCalculator.CalcDebuffGemCount(remainTime).ToString();
			}
			else
			{
				reduceDebuffGo.SetActive(false);
			}

			// 문제 재현
			if (transform.Find("DebugButton/Text").GetComponent<Text>().gameObject.activeSelf == true)
			{
				// The debug dump shows the current time, the dynamic font texture size and each
				// stored entry, with its key read as DateTime ticks.
				Font curFont = G.ResourceManager.LoadFont(G.MainContext.Language);
				StringBuilder debugStringBuilder = new StringBuilder();
				debugStringBuilder.AppendLine(string.Format("Now = {0}", DateTime.Now));
				debugStringBuilder.AppendLine((curFont.dynamic) ? string.Format("Dynamic Font Texture = {0}x{1}\n\n", curFont.material.mainTexture.width, curFont.material.mainTexture.height) : "\n");
				debugStringBuilder.AppendLine("----------STORAGE----------");
				foreach (var pair in warehouse.GetProductList)
				{
					debugStringBuilder.AppendLine(string.Format("{0} = {1}\n", new DateTime(pair.Key), pair.Value));
				}
				transform.Find("DebugButton/Text").GetComponent<Text>().text = debugStringBuilder.ToString();
			}
		}

		/// <summary>
		/// Fills whichever market panel is showing. The price colour is dark brown when the sale
		/// price equals default price times count, red above that and blue below. For example,
		/// default 10, count 12 and sale 150 give a normal price of 120 and +25% in red.
		/// </summary>
		void FillMarketDealerUiOrRegularCustomerUi(RegularCustomer regularCustomer)
		{
			int count = warehouse.CurrentCount;
			decimal defaultPrice = GameCalculator.CalcProductDefaultPrice(farmlandData, farmland.CurrentLevel);
			Color normalColor = new Color(0.3176f, 0.0745f, 0f);
			float variationPercent = 0f;
			decimal finalPrice = G.MainContext.GetSalePrice(farmland, count);
			// When the sale price is not positive, the colour stays normal and the variation stays
			// 0.
			if (finalPrice > 0)
			{
				decimal normalPrice = decimal.Round(defaultPrice * count);
				if (finalPrice != normalPrice)
				{
					normalColor = finalPrice > normalPrice ? Color.red : Color.blue;
					variationPercent = ((float)(finalPrice / normalPrice) - 1f) * 100f;
				}
			}
			if (regularCustomer.IsAppear)
			{
				regularCustomerUi.RemainTimeText.Text = G.StringBag.TranslateFormat(
					"#sb(TimeS_d)", Mathf.RoundToInt(farmland.RemainCustomerDisappearSecond));
				regularCustomerUi.SaleText.Text = StringHelper.NumberToUnitFormat(finalPrice, 7, 4);
				regularCustomerUi.PriceGo.SetActive(count > 0);
				regularCustomerUi.ProductNothingText.gameObject.SetActive(count == 0);
				// The format shows one optional decimal with an explicit sign: 12.34 becomes
				// "+12.3%", -5 becomes "-5%" and 0 becomes "0%".
				if (pricePercent != variationPercent)
				{
					pricePercent = variationPercent;
					regularCustomerUi.CompareText.Text = string.Format("{0:+#0.#;-#0.#;0}%", variationPercent);
				}

				if (regularCustomer.JackpotBuffId != 0)
				{
					// The rainbow sequence starts once per jackpot and colours both price texts.
					// It is killed when the jackpot is sold, when the customer leaves, or in
					// OnDisable.
					if (jackpotPriceFxSequence == null)
					{
						jackpotPriceFxSequence = MakeRainbowBlinkSequence(
							() => regularCustomerUi.SaleText.TextUi.color,
							delegate(Color c) {
								regularCustomerUi.SaleText.TextUi.color = regularCustomerUi.CompareText.TextUi.color = c;
							}
						);
					}

				}
				else
				{
					regularCustomerUi.SaleText.TextUi.color = normalColor;
					regularCustomerUi.CompareText.TextUi.color = normalColor;
				}
			}
			else
			{
				// With the dealer showing, any leftover jackpot colour effect is stopped before
				// the dealer's texts are coloured.
				if (jackpotPriceFxSequence != null)
				{
					jackpotPriceFxSequence.Kill();
					jackpotPriceFxSequence = null;
				}
				marketDealerUi.SaleText.Text = StringHelper.NumberToUnitFormat(finalPrice, 7, 4);
				marketDealerUi.SaleText.TextUi.color = normalColor;
				marketDealerUi.PriceGo.SetActive(count > 0);
				marketDealerUi.ProductNothingText.gameObject.SetActive(count == 0);
				if (pricePercent != variationPercent)
				{
					pricePercent = variationPercent;
					marketDealerUi.CompareText.Text = string.Format("{0:+#0.#;-#0.#;0}%", variationPercent);
				}
				marketDealerUi.CompareText.TextUi.color = normalColor;
			}
		}

		/// <summary>
		/// 부가 이벤트 손님이 물건을 사러 올 때 시장 아이템의 상인을 해당 손님으로 대체한다.
		/// </summary>
		void SetRegularCustomerUi(RegularCustomer regularCustomer, bool isImmediate)
		{
			// Acts only when the customer's presence changed. The first call with no customer
			// therefore does nothing, because the dealer panel already exists from Awake.
			if (isRegularCustomerAppear == regularCustomer.IsAppear)
				return;

			isRegularCustomerAppear = regularCustomer.IsAppear;

			GameObject currentPanel;
			GameObject nextPanel;
			if (isRegularCustomerAppear)
			{
				// The outgoing panel object is read before Clear, so it can still be animated and
				// destroyed by PlayCustomerPanelAni.
				regularCustomerUi.Create(RegularCustomerPrefab);
				regularCustomerUi.SetParent(customerGo);
				currentPanel = marketDealerUi.MarketDealerGo;
				nextPanel = regularCustomerUi.RegularCustomerGo;
				marketDealerUi.Clear();
			}
			else
			{
				// 이름/아바타, 판매가 위치 고정 오류로 새로 만들기
				marketDealerUi.Create(MarketDealerPrefab);
				marketDealerUi.SetParent(dealerGo);
				currentPanel = regularCustomerUi.RegularCustomerGo;
				nextPanel = marketDealerUi.MarketDealerGo;
				regularCustomerUi.Clear();
			}

			PlayCustomerPanelAni(currentPanel, nextPanel, isImmediate);

			if (isRegularCustomerAppear)
			{
				// The name, icon and message come from the customer's data only after the new
				// panel exists.
				CustomerData customer = regularCustomer.Data;
				regularCustomerUi.NameText.Text = string.Format("#sb({0})", customer.Name);
				regularCustomerUi.IconImage.sprite = G.ResourceManager.LoadSprite(customer.IconPath);
				regularCustomerUi.MessageText.Text = customer.Message;
			}

			// Prices are filled right away, so the new panel never shows empty price texts for a
			// frame.
			FillMarketDealerUiOrRegularCustomerUi(regularCustomer);
		}

		/// <summary>
		/// Instantiates the cleaner prefab under this card and wires its money, gem and video
		/// buttons to the cleaner handlers. It fills in name, icon, message and description; the
		/// caller sets the fee texts.
		/// </summary>
		FarmlandCleanerCustomer CreateCleanerCustomer(CustomerData customerData)
		{
			FarmlandCleanerCustomer fcc = new FarmlandCleanerCustomer();

			GameObject customerPrefab = G.ResourceManager.Instantiate("Prefab/Ui/Farmland/CleanerCustomer", transform);
			fcc.CleanerGo = customerPrefab;
			fcc.CleanerIconImage = customerPrefab.transform.Find("Frame/IconFrame/Icon").GetComponent<Image>();
			fcc.CleanerNameText = customerPrefab.transform.Find("Frame/NameText").GetComponent<TextLocalizer>();
			fcc.CleanerMessageText = customerPrefab.transform.Find("Frame/MessageText").GetComponent<TextLocalizer>();
			fcc.CleanerDescText = customerPrefab.transform.Find("Frame/DescText").GetComponent<TextLocalizer>();
			Button moneyButton = customerPrefab.transform.Find("MoneyButton").GetComponent<Button>();
			moneyButton.onClick.AddListener(OnClickCleanerMoneyButton);
			fcc.CleanerMoneyButtonText = moneyButton.transform.Find("Text").GetComponent<TextLocalizer>();
			Button gemButton = customerPrefab.transform.Find("GemButton").GetComponent<Button>();
			gemButton.onClick.AddListener(OnClickCleanerGemButton);
			fcc.CleanerGemButtonText = gemButton.transform.Find("Text").GetComponent<TextLocalizer>();
			fcc.CleanerVideoButton = customerPrefab.transform.Find("VideoButton").GetComponent<Button>();
			fcc.CleanerVideoButton.onClick.AddListener(OnClickCleanerVideoButton);

			fcc.CleanerNameText.Text = string.Format("#sb({0})", customerData.Name);
			fcc.CleanerIconImage.sprite = G.ResourceManager.LoadSprite(customerData.IconPath);
			fcc.CleanerMessageText.Text = customerData.Message;
			fcc.CleanerDescText.Text = customerData.TranslatedDesc;

			return fcc;
		}

		/// <summary>
		/// Drops the widget references and destroys the panel. Detaching first takes it out of the
		/// hierarchy at once, since Destroy completes only at the end of the frame.
		/// </summary>
		void ClearCleanerCustomer(FarmlandCleanerCustomer customer)
		{
			customer.CleanerIconImage = null;
			customer.CleanerNameText = null;
			customer.CleanerMessageText = null;
			customer.CleanerDescText = null;
			customer.CleanerMoneyButtonText = null;
			customer.CleanerGemButtonText = null;
			customer.CleanerVideoButton = null;
			customer.CleanerGo.transform.SetParent(null);
			Destroy(customer.CleanerGo);
		}

		void SetFarmlandImage()
		{
			// The plot sprite is loaded by the farmland data id under Ui/Farmland.
			farmlandImage.sprite = G.ResourceManager.LoadSprite(
				string.Format("Ui/Farmland/{0}", farmlandData.Id));

			// .9.png 발생에 의해 강제 크기 지정
			RectTransform imageRt = farmlandImage.GetComponent<RectTransform>();
			imageRt.sizeDelta = farmlandImage.sprite.textureRect.size;
		}

		/// <summary>
		/// Ignored outside build or upgrade states. UpdateFarmlandItem eases the value back to 1.
		/// </summary>
		public void SetBuildSawTimeScale(float timeScale)
		{
			if (!workData.IsBuildOrUpgradeState)
			{
				return;
			}

			buildSawTimeScale = timeScale;
		}

		/// <summary>
		/// Visibility is updated first and sound second, for both real transitions and the initial
		/// call from Setup.
		/// </summary>
		void OnFarmlandWorkStateChanged(Farmland.WorkState oldState, Farmland.WorkState newState)
		{
			SetVisibleByWorkState(oldState, newState);
			SetSoundByWorkState(oldState, newState);
		}

		void SetVisibleByWorkState(Farmland.WorkState oldState, Farmland.WorkState newState)
		{
			// Build and Upgrade show the build widgets, the animated speed-up buttons (staggered
			// left then right), the fences and the saw. Working and WarehouseFull show production
			// and market widgets and close the fences.
			switch (newState)
			{
				case Farmland.WorkState.Build:
				case Farmland.WorkState.Upgrade:
					farmlandBuildGo.SetActive(true);
					farmlandWorkingGo.SetActive(false);
					marketBuildGo.SetActive(true);
					marketWorkingGo.SetActive(false);
					ShowBuildReduceButton(reduceBuildADButton, true);
					ShowBuildReduceButton(reduceBuildGemButton, false);
					ShowBuildFence(buildBackFence, false);
					ShowBuildFence(buildFrontFence, true);
					buildSaw.gameObject.SetActive(true);
					break;

				case Farmland.WorkState.Working:
				case Farmland.WorkState.WarehouseFull:
					farmlandBuildGo.SetActive(false);
					farmlandWorkingGo.SetActive(true);
					marketBuildGo.SetActive(false);
					marketWorkingGo.SetActive(true);
					HideBuildFence(buildBackFence, false);
					HideBuildFence(buildFrontFence, true);
					buildSaw.gameObject.SetActive(false);
					// Smoke spawns at the plot image only when leaving Build or Upgrade, not on
					// the Working/WarehouseFull toggle.
					if (oldState == Farmland.WorkState.Build || oldState == Farmland.WorkState.Upgrade)
					{
						ParticleSystem ps = ParticleUtil.Spawn("Smoke_A", transform, true);
						ps.transform.position = farmlandImage.transform.position;
					}
					break;
			}

			// Only Build to Working loads the plot image; after an upgrade the existing image
			// stays.
			if (oldState == Farmland.WorkState.Build && newState == Farmland.WorkState.Working)
			{
				SetFarmlandImage();
			}
		}

		void SetSoundByWorkState(Farmland.WorkState oldState, Farmland.WorkState newState)
		{
			// Sound plays only for the currently selected farmland. Stopping before playing means
			// Build to Build, as in Setup, restarts the looping build sound.
			if (G.MainContext.CurrentFarmland != farmland)
			{
				return;
			}


			switch (oldState)
			{
				case Farmland.WorkState.Build:
				case Farmland.WorkState.Upgrade:
					G.SoundManager.Stop("build");
					break;
			}

			switch (newState)
			{
				case Farmland.WorkState.Build:
				case Farmland.WorkState.Upgrade:
					G.SoundManager.Play("build", true);
					break;
			}
		}

		/// <summary>
		/// Seven colour steps take 0.1 + 6 * 0.2 = 1.3 s. The yoyo loop then plays them backward
		/// and forward forever.
		/// </summary>
		Sequence MakeRainbowBlinkSequence(DOGetter<Color> getter, DOSetter<Color> setter)
		{
			return DOTween.Sequence()
				.Append(DOTween.To(getter, setter, new Color(1f, 0f, 1f), .1f).SetEase(Ease.Linear))
				.Append(DOTween.To(getter, setter, new Color(1f, 0.25f, 0.25f), .2f).SetEase(Ease.Linear))
				.Append(DOTween.To(getter, setter, new Color(1f, 0.5f, 0.25f), .2f).SetEase(Ease.Linear))
				.Append(DOTween.To(getter, setter, new Color(0.5f, 1f, 0f), .2f).SetEase(Ease.Linear))
				.Append(DOTween.To(getter, setter, new Color(0f, 1f, 1f), .2f).SetEase(Ease.Linear))
				.Append(DOTween.To(getter, setter, new Color(0.25f, 0.25f, 1f), .2f).SetEase(Ease.Linear))
				.Append(DOTween.To(getter, setter, new Color(0.5f, 0f, 1f), .2f).SetEase(Ease.Linear))
				.SetLoops(-1, LoopType.Yoyo);
		}

		void PlayCustomerPanelAni(GameObject currentPanel, GameObject nextPanel, bool isImmediate)
		{
			// The incoming panel is activated first. The outgoing one is detached and destroyed,
			// either at once or after it has shrunk.
			nextPanel.SetActive(true);

			TweenCallback onComplete = delegate()
			{
				currentPanel.transform.SetParent(null);
				Destroy(currentPanel);
			};

			if (isImmediate)
			{
				onComplete.Invoke();
			}
			else
			{
				// Animated swap: the old panel squashes to zero width over 0.2 s, then the new
				// panel, which starts at zero width, grows back over the next 0.2 s.
				nextPanel.transform.localScale = new Vector3(0f, 1f, 1f);
				currentPanel.transform.DOScaleX(0f, .2f)
					.SetEase(Ease.InBounce)
					.OnComplete(onComplete);
				nextPanel.transform.DOScaleX(1f, .2f)
					.SetDelay(.2f)
					.SetEase(Ease.OutBounce);
			}
		}

		void ShowBuildFence(SkeletonGraphic fence, bool isFront)
		{
			fence.gameObject.SetActive(true);
			// DOKill cancels a pending hide sequence on this fence, so showing during a hide does
			// not deactivate the fence 2 s later.
			fence.transform.DOKill();
			fence.SetToSetupPose();
			fence.AnimationName = isFront ? "start_f" : "start_b";
		}

		void HideBuildFence(SkeletonGraphic fence, bool isFront)
		{
			// Skips fences that are already hidden or mid-hide, so a repeated Working-state change
			// does not restart the end animation.
			if (fence.gameObject.activeSelf == false || DOTween.IsTweening(fence.transform))
				return;

			fence.transform.DOKill();
			fence.SetToSetupPose();
			fence.AnimationName = isFront ? "end_f" : "end_b";
			// The sequence is targeted at the transform so IsTweening and DOKill see it. It
			// deactivates the fence after the 2 s end animation.
			DOTween.Sequence()
				.SetTarget(fence.transform)
				.AppendInterval(2f)
				.AppendCallback(delegate()
				{
					fence.gameObject.SetActive(false);
				});
		}

		void ShowBuildReduceButton(Button btn, bool isLeft)
		{
			Transform btnTrans = btn.transform;
			btnTrans.DOKill();
			Animation ani = btn.GetComponent<Animation>();
			ani.Stop();
			// Scale is forced to zero, and the button's Animation plays after 0.2 s for the left
			// button or 0.3 s for the right one. It plays only if the button is still active in
			// the hierarchy.
			btnTrans.localScale = Vector3.zero;
			DOTween.Sequence()
				.SetTarget(btnTrans)
				.SetDelay(isLeft ? 0.2f: 0.3f)
				.AppendCallback(delegate ()
				{
					if (ani.gameObject.activeInHierarchy)
					{
						ani.Play();
					}
				});
		}
	}
}
