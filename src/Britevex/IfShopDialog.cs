/*
 * Builds and runs the shop dialog. OnShow walks the item data table group by group and creates one
 * group object per non-empty group and one row per item. Each row's buy button is wired either to
 * a gem or money purchase through the main context or to a store purchase through the IAP manager.
 * Two coroutines started in OnShow refresh the free-gem ad button and the buff rows every 0.1
 * seconds until OnHide stops them. Scrolling deactivates rows outside the viewport, and the scroll
 * offset is kept in a static field between openings. MoveItemPosition scrolls to an item type
 * using heights measured in Awake and OnShow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Britevex
{
	public class IfShopDialog : UiDialog
	{
		//=================================================================================
		// Public Variables
		//=================================================================================

		public GameObject ShopDialogItemGroupPrefab;
		public GameObject ShopDialogItemPrefab;

		//=================================================================================
		// Private Variables
		//=================================================================================

		/// <summary>
		/// 무료 젬을 보상해 주는 광고를 시청하면 젬을 받는다.
		/// </summary>
		TextLocalizer adRewardText;
		Button adWatchButton;
		Image adLoadingImage;
		TextLocalizer adRemainTimeText;

		/// <summary>
		/// 버프 효과가 진행 중일 때 아이템을 다시 사거나 사용하지 못하도록 한다.
		/// </summary>
		List<GameObject> buffFunctionalItemGoTable = new List<GameObject>();

		/// <summary>
		/// Holds every store purchase button; BuyProduct disables all of them while one purchase
		/// request runs, so only one runs at a time.
		/// </summary>
		List<Button> iapProductBuyButtonList = new List<Button>();

		/// <summary>
		/// Maps each item data id to its row, so a purchase event can switch that row to its
		/// purchased look; a later row with the same id overwrites the entry.
		/// </summary>
		Dictionary<int, GameObject> shopDialogItemGoTable = new Dictionary<int, GameObject>();

		ScrollRect scrollRect;
		RectTransform scrollRectRt;
		/// <summary>
		/// contentSpacing is the gap between groups in the content layout, read in Awake.
		/// itemGroupSpacing is the gap between rows inside a group, read from the group prefab in
		/// OnShow. itemMinHeight is the row prefab's minimum height. All three feed the group
		/// height and scroll math.
		/// </summary>
		float contentSpacing;
		float itemGroupSpacing;
		float itemMinHeight;

		/// <summary>
		/// Gets one entry per created row in creation order, so the first index of a type counts
		/// the rows above that type's first row.
		/// </summary>
		List<ItemType> sortedItemTypeList = new List<ItemType>();
		/// <summary>
		/// Stores the group index where each item type first appears; later groups with the same
		/// type do not replace it.
		/// </summary>
		Dictionary<ItemType, int> itemTypeToGroupIndexTable = new Dictionary<ItemType, int>();

		/// <summary>
		/// ScrollRect 를 갖는 Ui 는 실제 Content 가 Open 될 때 Content 내용에 따라
		/// 스크롤 할 수 있는 위치가 달라질 수 있다.
		/// 스크롤 위치를 유지하고 싶으면 static 으로 변수를 선언하지 않으면 안된다.
		/// </summary>
		public static float LastScrollPos;

		//=================================================================================
		// Overrides/Overloads
		//=================================================================================

		protected override void Awake()
		{
			base.Awake();

			Button button = transform.Find("CloseButton").GetComponent<Button>();
			button.onClick.AddListener(OnClickCloseButton);

			adRewardText = transform.Find("FreeGem/GemImage/RewardText").GetComponent<TextLocalizer>();
			adRewardText.Text = GameConst.Data.FreeGemRewardCount.ToString();

			adWatchButton = transform.Find("FreeGem/Watch/WatchButton").GetComponent<Button>();
			adWatchButton.onClick.AddListener(OnClickAdWatchButton);

			adLoadingImage = transform.Find("FreeGem/Watch/WatchButton/LoadingImage").GetComponent<Image>();

			adRemainTimeText = transform.Find("FreeGem/Watch/RemainTimeText").GetComponent<TextLocalizer>();

			scrollRect = transform.Find("ItemList").GetComponent<ScrollRect>();
			scrollRect.onValueChanged.AddListener(OnItemListScrollRectValueChanged);

			scrollRectRt = scrollRect.content.GetComponent<RectTransform>();
			contentSpacing = scrollRect.content.GetComponent<VerticalLayoutGroup>().spacing;

			// Read from the prefab rather than an instance, so the value is known before any row
			// exists.
			itemMinHeight = ShopDialogItemPrefab.GetComponent<LayoutElement>().minHeight;
		}

		void OnEnable()
		{
			// The handler is registered on enable and removed on disable, so purchase events reach
			// the dialog only while it is active.
			G.GameEventSystem.RegisterHandler(typeof(GeInAppPurchaseSuccessed), OnGeInAppPurchaseSuccessed);
		}

		void OnDisable()
		{
			G.GameEventSystem.UnregisterHandler(typeof(GeInAppPurchaseSuccessed), OnGeInAppPurchaseSuccessed);
		}

		void OnItemListScrollRectValueChanged(Vector2 pos)
		{
			AdjustItemVisibility();
		}

		void OnGeInAppPurchaseSuccessed(GameEvent arg)
		{
			GeInAppPurchaseSuccessed inAppPurchaseSuccessedEvent = arg as GeInAppPurchaseSuccessed;
			ItemData itemData = ItemData.Table.Get(inAppPurchaseSuccessedEvent.ItemDataId);

			// Only disposable items switch to the purchased look; other items can be bought again.
			if (itemData.IsDisposable)
			{
				ShowPurchasedUI(shopDialogItemGoTable[itemData.Id]);
			}
		}

		public override void OnShow(object param)
		{
			VerticalLayoutGroup shopDialogItemGroupPrefabVerticalLayoutGroup = ShopDialogItemGroupPrefab.GetComponentInChildren<VerticalLayoutGroup>();
			// padding.vertical is the top plus bottom padding of the group's inner layout.
			float padding = shopDialogItemGroupPrefabVerticalLayoutGroup.padding.vertical;
			itemGroupSpacing = shopDialogItemGroupPrefabVerticalLayoutGroup.spacing;

			int itemGroupIndex = 0;
			var enumerator = ItemData.Table.GetGroupEnumerator;
			while (enumerator.MoveNext())
			{
				KeyValuePair<int, List<ItemData>> keyValuePair = enumerator.Current;

				// Only items with no store product id are kept. A group left empty by this filter
				// gets no group object and does not advance itemGroupIndex.
				List<ItemData> itemDataGroup = keyValuePair.Value.Where(d => string.IsNullOrEmpty(d.IapProductId)).ToList();
				if (itemDataGroup.Count == 0)
				{
					continue;
				}

				//
				// Group
				//
				GameObject itemGroupGo = G.ResourceManager.Instantiate(ShopDialogItemGroupPrefab, scrollRect.content);
				// Group height is rows plus padding plus the gaps between rows. With itemMinHeight
				// 100, three items, padding 20 and spacing 10, that is 300 + 20 + 20 = 340.
				itemGroupGo.GetComponent<LayoutElement>().minHeight = itemMinHeight * itemDataGroup.Count + padding + (itemDataGroup.Count - 1) * itemGroupSpacing;

				//
				// Item
				//
				for (int idIndex = 0; idIndex < itemDataGroup.Count; ++idIndex)
				{
					ItemData itemData = itemDataGroup[idIndex];

					Product iapProduct = null;
					if (string.IsNullOrEmpty(itemData.IapProductId) == false)
					{
						if (G.IapManager.IsInitialized == false)
						{
							continue;
						}

						iapProduct = G.IapManager.GetProduct(itemData);
						if (iapProduct == null)
						{
							continue;
						}
					}

					GameObject itemGo = G.ResourceManager.Instantiate(ShopDialogItemPrefab, itemGroupGo.transform.Find("ItemGroup"));
					itemGo.name = itemData.Name;

					// Icon Image
					Image iconImage = itemGo.transform.Find("Item/ItemImage/Image").GetComponent<Image>();
					iconImage.sprite = G.ResourceManager.LoadSprite(string.Format("Ui/Dialog/Shop/{0}", itemData.Id));
					iconImage.SetNativeSize();

					// Item Name Text
					TextLocalizer itemNameText = itemGo.transform.Find("Item/ItemInfo/ItemNameText").GetComponent<TextLocalizer>();
					itemNameText.Text = string.Format("#sb({0})", itemData.Name);

					// Item Description Text
					string tag = G.MainContext.GetPurchasedDisposableItemTag(itemData.Id);
					// An already-bought disposable item shows the purchased state and gets no
					// description, price or button handler, but it is still added to the lookup
					// tables below.
					if (itemData.IsDisposable && G.MainContext.IsExistUsedTag(tag))
					{
						ShowPurchasedUI(itemGo);
					}
					else
					{
						TextLocalizer itemDescText = itemGo.transform.Find("Item/ItemInfo/ItemDescText").GetComponent<TextLocalizer>();
						itemDescText.Text = string.Format("#sb({0})", itemData.Desc);

						// Sale Image
						GameObject saleImageGo = itemGo.transform.Find("Item/SaleImage").gameObject;
						saleImageGo.SetActive(itemData.IsSale);

						GameObject buyIapButtonGo = itemGo.transform.Find("Item/BuyIapButton").gameObject;
						// Exactly one of the two buy buttons is active: the store button when a
						// product was found, and the gem or money button otherwise.
						buyIapButtonGo.SetActive(iapProduct != null);

						GameObject buyItemButtonGo = itemGo.transform.Find("Item/BuyItemButton").gameObject;
						buyItemButtonGo.SetActive(iapProduct == null);

						if (iapProduct != null)
						{
							// Buy IAP Button
							Button buyIapButton = buyIapButtonGo.GetComponent<Button>();
							// Currency code and localized price come straight from the store
							// product metadata and bypass the localizer.
							buyIapButton.transform.Find("UnitText").GetComponent<Text>().text = iapProduct.metadata.isoCurrencyCode;
							buyIapButton.transform.Find("Text").GetComponent<Text>().text = iapProduct.metadata.localizedPriceString;
							buyIapButton.onClick.AddListener(() =>
							{
								if (G.MainContext.IsExistUsedTag(tag))
								{
									return;
								}

								StartCoroutine(BuyProduct(itemData));
							});

							iapProductBuyButtonList.Add(buyIapButton);
						}
						else
						{
							// Buy Item Button
							Button buyItemButton = buyItemButtonGo.GetComponent<Button>();
							buyItemButton.transform.Find("GemImage").gameObject.SetActive(itemData.GemPrice > 0);
							buyItemButton.transform.Find("MoneyImage").gameObject.SetActive(itemData.MoneyPrice > 0);
							TextLocalizer priceText = buyItemButton.transform.Find("Text").GetComponent<TextLocalizer>();
							// Gem price takes precedence: above zero it is shown with separators,
							// otherwise MoneyPrice is shown in unit format. Both icons are active
							// if both prices are positive.
							priceText.Text = itemData.GemPrice > 0 ? string.Format("{0:N0}", itemData.GemPrice) : StringHelper.NumberToUnitFormat(itemData.MoneyPrice);

							buyItemButton.onClick.AddListener(() =>
							{
								//
								// 구매 필요 조건 확인
								//
								if (itemData.GemPrice > 0)
								{
									if (G.MainContext.GetGem() < itemData.GemPrice)
									{
										IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(NotEnoughGem1)", "#sb(OK)");
										return;
									}
								}
								else
								{
									if (G.MainContext.GetReadyMoney() < itemData.MoneyPrice)
									{
										IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(NeedMoreCash)", "#sb(OK)");
										return;
									}
								}

								//
								// 사용 시도
								//
								if (G.MainContext.UseFunctionalItem(itemData) == false)
								{
									IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(FailedApplyFunctionalItem)", "#sb(OK)");
									return;
								}

								//
								// Post-action
								//
								if (itemData.IsDisposable)
								{
									ShowPurchasedUI(itemGo);
									G.MainContext.AddUsedTag(G.MainContext.GetPurchasedDisposableItemTag(itemData.Id));
								}

								if (itemData.Type == ItemType.ExpirationDay)
								{
									IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", G.StringBag.TranslateFormat("#sb(ExpirationDayItemMsg_d)", itemData.Param), "#sb(OK)");
								}
							});
						}


						//
						// 기타
						//
						if (itemData.Type == ItemType.Buff)
						{
							buffFunctionalItemGoTable.Add(itemGo);
						}
					}

					// Every item that got a row is recorded here, including items already
					// purchased.
					shopDialogItemGoTable[itemData.Id] = itemGo;
					sortedItemTypeList.Add(itemData.Type);

					if (itemTypeToGroupIndexTable.ContainsKey(itemData.Type) == false)
					{
						itemTypeToGroupIndexTable[itemData.Type] = itemGroupIndex;
					}
				}

				++itemGroupIndex;
			}

			// Both coroutines loop forever and are stopped only by StopAllCoroutines in OnHide.
			StartCoroutine(UpdateFreeGem());
			StartCoroutine(UpdateBuffFunctionalItem());

			// Restores the content offset saved by the last OnHide; LastScrollPos starts at 0.
			scrollRectRt.anchoredPosition = new Vector2(scrollRectRt.anchoredPosition.x, LastScrollPos);
		}

		public override void OnHide()
		{
			StopAllCoroutines();

			// Because the field is static, this value survives the dialog being destroyed and
			// recreated.
			LastScrollPos = scrollRectRt.anchoredPosition.y;
		}

		//=================================================================================
		// Private Member Functions
		//=================================================================================

		void OnClickCloseButton()
		{
			Hide();
		}

		void OnClickAdWatchButton()
		{
			// When ShowNetworkCheckDialog returns true, no ad is requested and no spinner is
			// started.
			if (IfNetworkCheckDialog.ShowNetworkCheckDialog())
			{
				return;
			}

			adLoadingImage.gameObject.SetActive(true);

			// Spins the loading image one full turn per second with no end, until DOKill in the
			// action's second callback stops it.
			adLoadingImage.transform.DOLocalRotate(new Vector3(0f, 0f, -360f), 1f, RotateMode.Fast).SetRelative(true).SetLoops(-1).SetEase(Ease.Linear);

			// The first callback sets the next watch time and reward and counts the ad only when
			// the video was shown; the second hides the spinner and kills its tween.
			UiDialogAction<bool> action = UiDialogAction<bool>.Create(this, isShownVideo =>
			{
				if (isShownVideo)
				{
					G.MainContext.SetNextFreeGemAdWatchTimeAndReward();
                    G.MainContext.IncAdShownCount(PlacementType.FreeGem);
				}
			}, isShownVideo =>
			{
				adLoadingImage.gameObject.SetActive(false);
				adLoadingImage.transform.DOKill();
			});

			G.ExternalServiceManager.ShowPlacement(PlacementType.FreeGem, isShownVideo => action.Call(isShownVideo), true);

			TweenHelper.PlayClick(adWatchButton);
			G.SoundManager.Play("button");
		}

		IEnumerator UpdateFreeGem()
		{
			while (true)
			{
				DateTime nowTime = DateTime.UtcNow;
				long watchTime = G.MainContext.GetFreeGemAdWatchTime();

				// The stored watch time is in UTC ticks. While it lies in the future the button is
				// hidden and the remaining span is shown, so a watch time 90 seconds ahead
				// displays a 90-second span.
				if (watchTime > nowTime.Ticks)
				{
					adWatchButton.gameObject.SetActive(false);

					adRemainTimeText.gameObject.SetActive(true);
					adRemainTimeText.Text = StringHelper.TimeSpanToString(new DateTime(watchTime) - nowTime);
				}
				else
				{
					adWatchButton.gameObject.SetActive(true);
					// The button is disabled while a user-initiated placement is being processed,
					// which blocks a second request during an ad.
					adWatchButton.interactable = G.Esm.IsProcessingShowUserInitiatedPlacement ? false : true;

					adRemainTimeText.gameObject.SetActive(false);
				}

				yield return new WaitForSeconds(0.1f);
			}
		}

		IEnumerator UpdateBuffFunctionalItem()
		{
			while (true)
			{
				Buff buff = G.MainContext.GetBuff();
				foreach (GameObject itemGo in buffFunctionalItemGoTable)
				{
					// All buff rows share one buff state, so while the buff is active every buff
					// row shows the wait countdown instead of its buy button.
					itemGo.transform.Find("Item/BuyItemButton").gameObject.SetActive(buff.IsActive ? false : true);
					itemGo.transform.Find("Item/Wait").gameObject.SetActive(buff.IsActive);

					if (buff.IsActive)
					{
						// RemainTime is rounded to whole seconds, so 65.6 becomes a 66-second
						// span.
						itemGo.transform.Find("Item/Wait/Text").GetComponent<TextLocalizer>().Text = StringHelper.TimeSpanToString(new TimeSpan(0, 0, Mathf.RoundToInt(buff.RemainTime)));
					}
				}

				yield return new WaitForSeconds(0.1f);
			}
		}

		IEnumerator BuyProduct(ItemData itemData)
		{
			iapProductBuyButtonList.ForEach(b => b.interactable = false);

			// Because the outer coroutine waits on the inner one, the buttons are re-enabled
			// whether the inner one exits early or finishes.
			yield return StartCoroutine(BuyProductInternal(itemData));

			iapProductBuyButtonList.ForEach(b => b.interactable = true);
		}

		IEnumerator BuyProductInternal(ItemData itemData)
		{
			if (IfNetworkCheckDialog.ShowNetworkCheckDialog())
			{
				yield break;
			}

			// The billing server is contacted before the store purchase starts, and completion is
			// checked every 0.1 seconds.
			WWW www = new WWW(G.BillingServerTouchUri);
			while (www.isDone == false)
			{
				yield return new WaitForSeconds(0.1f);
			}

			int responseCode = 0;
			if (www.responseHeaders != null &&
				www.responseHeaders.ContainsKey("STATUS"))
			{
				string status = www.responseHeaders["STATUS"];
				// A status line such as HTTP/1.1 200 OK splits into three tokens, with the code
				// second. A missing or shorter status leaves responseCode at 0.
				string[] statusTokens = status.Split(' ');
				if (statusTokens.Length >= 3)
				{
					int.TryParse(statusTokens[1], out responseCode);
				}
			}

			// Any result other than 200, including no status at all, ends the purchase with no
			// dialog shown.
			if (responseCode != 200)
			{
				yield break;
			}

			bool buyResult = G.IapManager.BuyProduct(itemData);
			if (buyResult == false)
			{
				IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(FailedBuyIapProduct)", "#sb(OK)");
			}
		}

		/// <summary>
		/// Only each row's Item child is deactivated; the row object and its height stay in the
		/// layout, so the content size and scroll range do not change. Activity is changed only
		/// when it differs from the overlap result.
		/// </summary>
		void AdjustItemVisibility()
		{
			Rect viewportRect = MathHelper.CalcNaiveRectInWorldSpace(scrollRect.viewport.GetComponent<RectTransform>());
			foreach (Transform groupXform in scrollRectRt)
			{
				Transform itemGroupXform = groupXform.Find("ItemGroup");
				foreach (Transform itemGroupItemXform in itemGroupXform)
				{
					Rect itemRect = MathHelper.CalcNaiveRectInWorldSpace(itemGroupItemXform.GetComponent<RectTransform>());
					GameObject item = itemGroupItemXform.Find("Item").gameObject;

					if (viewportRect.Overlaps(itemRect))
					{
						if (item.activeSelf == false)
						{
							item.SetActive(true);
						}
					}
					else
					{
						if (item.activeSelf)
						{
							item.SetActive(false);
						}
					}
				}
			}
		}

		public void MoveItemPosition(ItemType type)
		{
			// FindIndex gives -1 for an absent type, which is clamped to 0 so the list scrolls to
			// the top.
			int idx = Math.Max(sortedItemTypeList.FindIndex(t => t == type), 0);
			// The offset is the rows above times (row height plus row spacing), plus one content
			// gap per group above. With row height 100, spacing 10, row index 4 in group 1 and
			// content spacing 20, that gives 440 + 20 = 460.
			float groupPos = (itemMinHeight + itemGroupSpacing) * idx;

			float typePos = 0f;
			if (itemTypeToGroupIndexTable.ContainsKey(type))
			{
				typePos = itemTypeToGroupIndexTable[type] * contentSpacing;
			}

			scrollRectRt.anchoredPosition = new Vector2(scrollRectRt.anchoredPosition.x, groupPos + typePos);
		}

		/// <summary>
		/// Does nothing for null. Otherwise it shows the purchased marker and hides the item info
		/// and both buy buttons.
		/// </summary>
		public void ShowPurchasedUI(GameObject itemGo)
		{
			if (itemGo == null)
			{
				return;
			}

			itemGo.transform.Find("Item/Purchased").gameObject.SetActive(true);
			itemGo.transform.Find("Item/ItemInfo").gameObject.SetActive(false);
			itemGo.transform.Find("Item/BuyIapButton").gameObject.SetActive(false);
			itemGo.transform.Find("Item/BuyItemButton").gameObject.SetActive(false);
		}

		public static void ShowShopDialog(ItemType? type)
		{
			// When no handle is returned, the existing modal handle of this type is looked up
			// instead, so the dialog can still be scrolled to the type.
			UiDialogHandle handle = G.UiManager.ShowModalPrefabByName("ShopDialog", UiManager.ModalOption.BlackCurtain, null);
			if (type.HasValue)
			{
				if (handle == null)
				{
					handle = G.UiManager.GetModalHandle<IfShopDialog>();
				}

				IfShopDialog shopDialog = handle.Dialog as IfShopDialog;
				shopDialog.MoveItemPosition(type.Value);
			}
		}
	}
} // namespace Britevex;
