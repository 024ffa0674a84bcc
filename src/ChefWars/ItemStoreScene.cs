/*
 * Builds an in-game shop. On start it reads every store record and sorts the records into gem,
 * theme, skin and furniture lists by category. It then loads each record's image sprite from a
 * fixed set of asset bundles, shows the gem category and starts the first-visit store tutorial,
 * whose completion callback grants gems. ShowStoreCategory is the central redraw: it rebuilds the
 * dropdown, picks the category's items, reuses or creates buttons and labels each one as equipped,
 * bought, equip or priced. Clicks go through OnBuyButtonClicked, which equips an owned item, plays
 * a rewarded ad, or confirms and hands off to ContinueWithPurchase, which charges gems or calls
 * the in-app purchase manager and saves the player. The _reloadBaseScene flag, set by equips and
 * purchases, decides on close whether the base scene is reloaded or only this scene is unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GameAnalyticsSDK;

using Wellador;

using Spine.Unity;

using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Events;

using Object = UnityEngine.Object;

namespace ChefWars
{
	public class ItemStoreScene : MonoBehaviour
	{

		public StoreItemButton storeItemPrefab;
		public RectTransform buttonContainer;

		public TMP_Dropdown dropdown;

		public TMP_Text gemCountLabel;
		public TMP_Text noteLabel;
		public SkeletonGraphic confetti;

		/// <summary>
		/// Set to true whenever a theme or skin is equipped or any non-gem item is bought.
		/// OnCloseButtonClicked reads it to switch back to the base scene so the change is drawn,
		/// instead of only unloading this scene.
		/// </summary>
		private bool _reloadBaseScene = false;

		/// <summary>
		/// The category currently drawn. OnDropdownChanged and ReloadShownCategory use it to know
		/// which index to store and what to redraw. Closing sets it to NONE, so the ad callback's
		/// GEMS check no longer redraws.
		/// </summary>
		private StoreCategory _currentStoreCategory = StoreCategory.GEMS;
		private List<StoreItem> _storeItems;

		/// <summary>
		/// Filled once in Start by exact match on the record's category string. A record whose
		/// category matches none of the four strings goes into no list, but its image is still
		/// loaded.
		/// </summary>
		private List<StoreItem> _gemStoreItems;
		private List<StoreItem> _themeStoreItems;
		private List<StoreItem> _furnitureStoreItems;
		private List<StoreItem> _skinStoreItems;

		/// <summary>
		/// Options currently in the dropdown, rebuilt by SetupDropdown for skins and furniture.
		/// GetDropdownContent indexes it with the stored per-category index, so that index must
		/// stay below its count.
		/// </summary>
		private List<TMP_Dropdown.OptionData> _dropdownContents;
		/// <summary>
		/// One option per theme record, in record order, holding the theme id and name.
		/// SetupDropdown filters it down to owned themes, and GetFurnitureStoreItems looks up the
		/// chosen theme in it.
		/// </summary>
		private List<TMP_Dropdown.OptionData> _roomThemesList;

		/// <summary>
		/// Maps an image name to its loaded sprite. It is built only after the asset fetch, so
		/// ShowStoreCategory must not run before then. Items whose image is missing are skipped
		/// when drawing.
		/// </summary>
		private Dictionary<string, Sprite> _spriteDictionary;
		private Dictionary<string, Sprite> _collectibleSpriteDictionary;

		/// <summary>
		/// Kept so the ad's second callback can refresh this one label without redrawing the whole
		/// list.
		/// </summary>
		private StoreItemButton _watchAdStoreItemButton;

		/// <summary>
		/// The selected dropdown position per category, kept across category switches so that
		/// returning to furniture or skins reselects the same entry. It is a position in the
		/// rebuilt option list, not an id.
		/// </summary>
		private int _furnitureDropdownIndex = 0;
		private int _skinsDropdownIndex = 0;

		private void Start()
		{
			// AssertIfNullFields checks these inspector fields by name, so renaming a field means
			// updating this list.
			string[] fields = { "storeItemPrefab", "buttonContainer", "dropdown", "gemCountLabel", "noteLabel", "confetti" };
			MiscUtils.AssertIfNullFields(this, fields);

			// Created before the records are read, so they exist and stay empty if reading the
			// records fails.
			_gemStoreItems = new List<StoreItem>();
			_themeStoreItems = new List<StoreItem>();
			_furnitureStoreItems = new List<StoreItem>();
			_skinStoreItems = new List<StoreItem>();
			_roomThemesList = new List<TMP_Dropdown.OptionData>();
			_dropdownContents = new List<TMP_Dropdown.OptionData>();

			UpdateGemCountLabel();
			// The listener is added once; SetupDropdown later changes only the options and the
			// value.
			InitialSetupDropdown();

			List<string> assetsToLoad = new List<string>();

			JsonRecord<StoreItem> storeItemsRecord = Game.instance.storeRecords;
			Player player = Game.GetComponent<Player>();

			// Match takes one handler for the record list and one for when no records are
			// available. In the second case every list and assetsToLoad stay empty.
			storeItemsRecord.GetAllRecords()
				.Match(
					storeItems =>
					{
						_storeItems = storeItems;

						foreach (StoreItem item in storeItems)
						{
							if (item.category == "gems")
							{
								_gemStoreItems.Add(item);
							}
							else if (item.category == "theme")
							{
								_themeStoreItems.Add(item);
								_roomThemesList.Add(new DropdownContent(item.id, item.name));
							}
							else if (item.category == "skins")
							{
								_skinStoreItems.Add(item);
							}
							else if (item.category == "furniture")
							{
								_furnitureStoreItems.Add(item);
							}

							// Every record's image is requested, whatever its category.
							assetsToLoad.Add(item.image);
						}
					},
					() =>
					{
						Wellador.Debug.LogError("Cannot get the store records.");
					});

			// OnCloseButtonClicked unloads these same five bundles, so a bundle added here should
			// be added to that list too.
			var bundleSource = new string[] {
				BundleType.STORE_SCENE_BUNDLE,
				BundleType.BASE_DEFAULT_BUNDLE,
				BundleType.BASE_FOREST_BUNDLE,
				BundleType.BASE_KINDERGARTEN_BUNDLE,
				BundleType.CHEF_POSES_BUNDLE
			};

			var assetBundleManager = Game.GetComponent<AssetBundleManager>();
			// Then runs once the sprites have loaded. Catch logs the error and still hides the
			// loading overlay so the screen is not left blocked, but no category is drawn in that
			// case.
			assetBundleManager.FetchAssets<Sprite>(bundleSource, assetsToLoad.ToArray(), false, true).Then((sprites) =>
			{
				_spriteDictionary = MiscUtils.CreateSpriteDictionary(sprites);

				Game.instance.loadingOverlay.Hide();
				// The first draw waits for the sprites because ShowStoreCategory reads
				// _spriteDictionary.
				ShowStoreCategory(StoreCategory.GEMS);

				TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();
				// The callback adds globalConfig.tutorialGems to the balance, saves, refreshes the
				// label and plays the confetti animation once on track 0. Whether it runs on later
				// visits is decided by TutorialManager.
				tutorialManager.StartTutorial(TutorialId.STORE_FIRST_TIME, () =>
				{
					player.currentGemCount = player.currentGemCount + (uint)Game.instance.globalConfig.tutorialGems;
					Player.Save(player, false);

					UpdateGemCountLabel();
					confetti.gameObject.SetActive(true);
					confetti.AnimationState.SetAnimation(0, "confetti_pop", false);
				});
			})
			.Catch((exception) =>
			{
				Wellador.Debug.LogError(exception);
				Game.instance.loadingOverlay.Hide();
			});
		}

		private void Update()
		{
			// In Unity the Android back button also reports as Escape, so both close the store the
			// same way the close button does.
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				OnCloseButtonClicked();
			}
		}

		private void InitialSetupDropdown()
		{
			dropdown.onValueChanged.AddListener(OnDropdownChanged);
		}

		/// <summary>
		/// Records the category, rebuilds the dropdown and picks the item list. It then hides every
		/// existing button and re-enables them in order, instantiating new ones only when the list
		/// is longer than the existing pool. Buttons are reused across redraws, never destroyed.
		/// </summary>
		private void ShowStoreCategory(StoreCategory storeCategory)
		{
			_currentStoreCategory = storeCategory;
			SetupDropdown(storeCategory);

			Player player = Game.GetComponent<Player>();

			List<StoreItem> storeItems = null;

			TMP_Dropdown.OptionData selectedProfileContent = null;
			DropdownContent selectedProfileDropdownContent = null;

			IAPManager iapManager = Game.GetComponent<IAPManager>();

			switch (storeCategory)
			{
				case StoreCategory.ROOMS:
					storeItems = GetThemeStoreItems();
					break;
				case StoreCategory.FURNITURE:
					// Furniture is filtered by the theme at the stored position in the options
					// SetupDropdown has just rebuilt. For example, index 0 is the active theme,
					// which SetupDropdown puts first.
					selectedProfileContent = GetDropdownContent(_furnitureDropdownIndex);
					selectedProfileDropdownContent = selectedProfileContent as DropdownContent;
					storeItems = GetFurnitureStoreItems(selectedProfileDropdownContent.id);
					break;
				case StoreCategory.SKINS:
					// With no unlocked chefs, storeItems stays null, so every button stays hidden.
					if (player.unlockedChefs.Count > 0)
					{
						selectedProfileContent = GetDropdownContent(_skinsDropdownIndex);
						selectedProfileDropdownContent = selectedProfileContent as DropdownContent;
						// Lowercased because GetSkinStoreItems compares it with the second
						// underscore part of each skin's image name.
						storeItems = GetSkinStoreItems(selectedProfileDropdownContent.id.ToLower());
					}
					break;
				default:
					storeItems = _gemStoreItems;
					break;
			}

			// Passing true also finds buttons that an earlier redraw hid, so they can be reused.
			StoreItemButton[] storeItemButtons = buttonContainer.GetComponentsInChildren<StoreItemButton>(true);
			foreach (var itemButton in storeItemButtons)
			{
				itemButton.gameObject.SetActive(false);
			}

			int buttonIndex = 0;

			if (storeItems != null && storeItems.Count > 0)
			{
				foreach (var item in storeItems)
				{
					if (!_spriteDictionary.ContainsKey(item.image))
					{
						Wellador.Debug.LogError("Store item " + item.name + " is not in the sprite dictionary! Skipping!");
						continue;
					}

					StoreItemButton itemButton = null;

					string itemButtonName = "StoreItemButton" + buttonIndex;
					if (storeItemButtons != null && storeItemButtons.Length > 0 && buttonIndex < storeItemButtons.Length)
					{
						itemButton = storeItemButtons[buttonIndex];
						itemButton.gameObject.SetActive(true);
					}
					else
					{
						// SetParent keeps the world transform by default, so the local scale is
						// reset to 1 to keep the container's scale from distorting the new button.
						itemButton = Instantiate(storeItemPrefab);
						itemButton.transform.SetParent(buttonContainer);
						itemButton.transform.localScale = new Vector3(1f, 1f, 1f);
						itemButton.name = itemButtonName;
					}

					// The default label is the gem cost. Real-money gem packs show the store price
					// instead, and watch_ad keeps its gemCost text here.
					string itemCostString = item.gemCost.ToString();
					if (item.category == "gems" && item.id != "watch_ad")
					{
						itemCostString = GetLocalizedCostString(item);
					}

					Wellador.Debug.LogWarning("Getting " + item.image);
					Sprite itemSprite = _spriteDictionary[item.image];

					itemButton.Setup(item: item,
									itemCostLabel: itemCostString,
									itemSprite: itemSprite,
									shownStoreCategory: storeCategory,
									buyButtonEventHandler: OnBuyButtonClicked);

					LocalizationManager locManager = Game.GetComponent<LocalizationManager>();
					AssetBundleManager assetBundleManager = Game.GetComponent<AssetBundleManager>();

					// Label precedence is watch-ad, then equipped, then owned. Unowned items keep
					// the label Setup gave them. Owned furniture shows the bought text because it
					// cannot be equipped, while owned themes and skins show the equip text with
					// the exclamation flag set.
					if (item.category == "gems" && item.id == "watch_ad")
					{
						_watchAdStoreItemButton = itemButton;
						UpdateWatchAdText(itemButton);
					}
					else if (IsStoreItemEquipped(item))
					{
						// The localized text arrives through a promise, so these labels change
						// after the loop has finished.
						locManager.GetLocalizedText("UI_STORE_SCENE_EQUIPPED", assetBundleManager).Then((str) =>
						{
							itemButton.SetButtonLabel(str, false);
						});
					}
					else if (IsStoreItemPurchased(item))
					{
						if (storeCategory == StoreCategory.FURNITURE)
						{
							locManager.GetLocalizedText("UI_STORE_SCENE_BOUGHT", assetBundleManager).Then((str) =>
							{
								itemButton.SetButtonLabel(str, false);
							});
						}
						else
						{
							locManager.GetLocalizedText("UI_STORE_SCENE_EQUIP", assetBundleManager).Then((str) =>
							{
								itemButton.SetButtonLabel(str, true);
							});
						}
					}

					buttonIndex++;
				}
			}
		}

		/// <summary>
		/// Shows the watch text when the ads manager has a loaded video and the loading text
		/// otherwise. A lookup failure is only logged to the debug overlay, and the previous label
		/// stays.
		/// </summary>
		private void UpdateWatchAdText(StoreItemButton button)
		{
			AssetBundleManager assetBundleManager = Game.GetComponent<AssetBundleManager>();
			LocalizationManager locManager = Game.GetComponent<LocalizationManager>();
			AdsManager adsManager = Game.GetComponent<AdsManager>();
			if (adsManager.HasLoadedVideo())
			{
				locManager.GetLocalizedText("UI_STORE_SCENE_WATCH", assetBundleManager)
						.Then((str) =>
						{
							button.SetButtonLabel(str, addExclamation: true);
						}).Catch((exception) =>
						{
							DebugOverlay.LogError("Error getting the localized text of UI_STORE_SCENE_WATCH. " + exception, true);
						});
			}
			else
			{
				locManager.GetLocalizedText("UI_STORE_SCENE_LOADING", assetBundleManager)
						.Then((str) =>
						{
							button.SetButtonLabel(str, false);
						}).Catch((exception) =>
						{
							DebugOverlay.LogError("Error getting the localized text of UI_STORE_SCENE_LOADING. " + exception, true);
						});
			}
		}

		/// <summary>
		/// Skins and furniture show the dropdown. Every other category hides it and shows a
		/// localized note instead: GEMS uses the gems note key, and ROOMS or anything else uses the
		/// more-rooms key.
		/// </summary>
		private void SetupDropdown(StoreCategory storeCategory)
		{
			dropdown.gameObject.SetActive(true);
			noteLabel.gameObject.SetActive(false);

			LocalizationManager locManager = Game.GetComponent<LocalizationManager>();
			AssetBundleManager assetBundleManager = Game.GetComponent<AssetBundleManager>();

			Player player = Game.GetComponent<Player>();

			if (storeCategory == StoreCategory.SKINS)
			{
				dropdown.ClearOptions();
				_dropdownContents = new List<TMP_Dropdown.OptionData>();

				// One option per unlocked chef, in unlocked order. If a chef record is not found,
				// content stays null and a null entry is still added, so option positions keep
				// matching unlockedChefs.
				foreach (string chefId in player.unlockedChefs)
				{
					DropdownContent content = null;
					Game.instance.chefRecords.GetRecordById(chefId).MatchSome((record) =>
					{
						content = new DropdownContent(record.id, record.name);
					});

					_dropdownContents.Add(content);
				}

				dropdown.AddOptions(_dropdownContents);
				// Reapplies the remembered chef. The listener sees the same index and returns
				// without another redraw.
				dropdown.value = _skinsDropdownIndex;
			}
			else if (storeCategory == StoreCategory.FURNITURE)
			{
				dropdown.ClearOptions();
				_dropdownContents = new List<TMP_Dropdown.OptionData>();

				foreach (var item in _roomThemesList)
				{
					DropdownContent itemContent = (DropdownContent)item;
					if (player.HasPurchasedTheme(itemContent.id))
					{
						// For example, active theme forest gives collectible_forest_bg. That
						// theme's option is inserted first, so it becomes option 0, the default
						// furniture selection.
						string currentSelectedItem = "collectible_" + player.currentActiveTheme + "_bg";
						if (currentSelectedItem == itemContent.id)
						{
							_dropdownContents.Insert(0, itemContent);
						}
						else
						{
							_dropdownContents.Add(itemContent);
						}
					}
				}

				dropdown.AddOptions(_dropdownContents);
				// The stored position is reapplied to the newly filtered list, so it selects
				// whichever owned theme now sits at that position.
				dropdown.value = _furnitureDropdownIndex;
			}
			else if (storeCategory == StoreCategory.GEMS)
			{
				dropdown.gameObject.SetActive(false);
				noteLabel.gameObject.SetActive(true);
				locManager.GetLocalizedText("UI_STORE_SCENE_NOTE", assetBundleManager).Then((str) =>
				{
					noteLabel.text = str;
				});
			}
			else
			{
				dropdown.gameObject.SetActive(false);
				noteLabel.gameObject.SetActive(true);
				locManager.GetLocalizedText("UI_STORE_SCENE_MORE_ROOMS", assetBundleManager).Then((str) =>
				{
					noteLabel.text = str;
				});
			}
		}

		/// <summary>
		/// The index is stored for the current category before reloading, so the new selection is
		/// read by ShowStoreCategory. SetupDropdown reapplies the stored index after ClearOptions has
		/// reset the value to 0, which calls this again; the index already shown is not reloaded.
		/// </summary>
		private void OnDropdownChanged(int dropdownIndex)
		{
			switch (_currentStoreCategory)
			{
				case StoreCategory.FURNITURE:
					if (_furnitureDropdownIndex == dropdownIndex) return;
					_furnitureDropdownIndex = dropdownIndex;
					break;
				case StoreCategory.SKINS:
					if (_skinsDropdownIndex == dropdownIndex) return;
					_skinsDropdownIndex = dropdownIndex;
					break;
			}

			ReloadShownCategory();
		}

		/// <summary>
		/// Handles the item's action button. Equipped items and owned furniture do nothing. Owned
		/// themes and skins are equipped. Everything else goes to a confirmation and then a purchase.
		/// </summary>
		private void OnBuyButtonClicked(StoreItemButton storeItemButton)
		{
			LocalizationManager locManager = Game.GetComponent<LocalizationManager>();
			AssetBundleManager assetBundleManager = Game.GetComponent<AssetBundleManager>();

			StoreItem storeItem = storeItemButton.storeItem;

			bool isItemPurchased = IsStoreItemPurchased(storeItem);
			bool isItemEquipped = IsStoreItemEquipped(storeItem);

			if (isItemEquipped)
			{
				return;
			}

			Player player = Game.GetComponent<Player>();
			// The gem cost followed by the first sprite of the text's sprite asset. For real-money
			// packs, it is replaced below by the store price.
			string gemCountString = storeItem.gemCost.ToString() + "<sprite=0>";

			bool continueWithPurchase = false;

			if (storeItem.category == "gems")
			{
				// Watch Ad
				if (storeItem.id == "watch_ad")
				{
					AdsManager adsManager = Game.GetComponent<AdsManager>();
					// Checked before anything changes, so when no ad can be shown the button keeps
					// its label and nothing else happens.
					if (!adsManager.CanShowVideoAd(true, true))
					{
						DebugOverlay.Log("AdsManager: ERROR. Cannot show video ad.", true);
						return;
					}

					locManager.GetLocalizedText("UI_STORE_SCENE_LOADING", assetBundleManager).Then((str) =>
					{
						storeItemButton.SetButtonLabel(str, false);
					});

					// The first callback logs an analytics source with the record's gemReceived
					// but credits globalConfig.adRewardGems. The credit is added only when the
					// player presses OK on the success notification. The second callback refreshes
					// the watch-ad label only while the gem category is still shown.
					adsManager.ShowVideoAd(() =>
					{
						GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gems", storeItem.gemReceived, "RewardedVideo", storeItem.id);

						SfxManager sfxManager = Game.GetComponent<SfxManager>();
						AudioClip audioClip = sfxManager.GetPreloadedSfx(SfxList.TREASURE_MEDIUM);

						uint rewardCount = (uint)Game.instance.globalConfig.adRewardGems;
						string[] locKeysAdSuccess = { "UI_WATCH_SUCCESS_HEADER", "UI_WATCH_SUCCESS_MESSAGE", "UI_OK" };
						LocalizationVariables[] locVarsAdSuccess = {
							null,
							new LocalizationVariables(rewardCount.ToString()),
							null
						};

						NotificationScene.LocalizeThenCreateAndShow(
							locKeysAdSuccess,
							locVarsAdSuccess,
							() =>
							{
								SceneManager.UnloadScene("NotificationScene");

								player.currentGemCount = player.currentGemCount + rewardCount;
								Player.Save(player, true);

								UpdateGemCountLabel();
							},
							null,
							null,
							audioClip,
							true);
					},
					() =>
					{
						if (_currentStoreCategory == StoreCategory.GEMS)
						{
							if (_watchAdStoreItemButton != null)
							{
								UpdateWatchAdText(_watchAdStoreItemButton);
							}
							else
							{
								// Without a stored watch-ad button, a full redraw sets one when
								// the watch_ad record is drawn.
								ReloadShownCategory();
							}
						}
					},
					true, true);
				}
				else
				{
					gemCountString = GetLocalizedCostString(storeItem);
					continueWithPurchase = true;
				}
			}
			else if (storeItem.category == "theme" || storeItem.category == "skins")
			{
				// Owned themes and skins are equipped at no cost. The id is split on underscores:
				// collectible_forest_bg sets the active theme to forest from part 1, and a skin id
				// gives the chef from part 0 and the skin from part 1.
				if (isItemPurchased)
				{
					string[] splitItemString = storeItem.id.Split('_');

					if (storeItem.category == "theme")
					{
						player.currentActiveTheme = splitItemString[1];
					}
					else if (storeItem.category == "skins")
					{
						string chefId = splitItemString[0];
						string skinId = splitItemString[1];

						SkinManager.EquipSkinForChef(chefId, skinId);
					}

					ReloadShownCategory();
					_reloadBaseScene = true;

					Player.Save(player, false);
				}
				else
				{
					continueWithPurchase = true;
				}
			}
			else if (storeItem.category == "furniture")
			{
				// Owned furniture does nothing, since it cannot be equipped.
				continueWithPurchase = !isItemPurchased;
			}

			if (continueWithPurchase)
			{
				// Gem packs cost real money, so they skip the balance check. Other items need
				// balance >= gemCost; for example, 120 gems against a cost of 150 opens the
				// not-enough-gems dialog instead.
				if (storeItem.category == "gems" || player.currentGemCount >= storeItem.gemCost)
				{
					string[] locKeys = { "UI_ARE_YOU_SURE", "UI_PURCHASE_STORE_ITEM_AT_COST", "UI_YES", "UI_NO" };
					// Only the second key, the message, receives variables: the item name and the
					// cost text.
					LocalizationVariables[] locVars = {
						null,
						new LocalizationVariables(storeItem.name, gemCountString),
					};

					NotificationScene.LocalizeThenCreateAndShow(
						locKeys, locVars,
						tToCallOnButton1Clicked: () =>
						{
							ContinueWithPurchase(storeItem);
							SceneManager.UnloadScene("NotificationScene");
						},
						null);
				}
				else
				{
					string[] locKeys = { "UI_NOTIF_NOT_ENOUGH_GEMS_HEADER", "UI_GO_TO_STORE_BUY_GEMS", "UI_OK", "UI_CANCEL" };

					// OK on this dialog closes it and switches the store to the gem category.
					NotificationScene.LocalizeThenCreateAndShow(
						locKeys, null,
						tToCallOnButton1Clicked: () =>
						{
							SceneManager.UnloadScene("NotificationScene");
							ShowStoreCategory(StoreCategory.GEMS);
						},
						null);
				}
			}
		}

		/// <summary>
		/// Applies a confirmed purchase. Gem packs go through the in-app purchase manager and
		/// return early. Other items record ownership, redraw, flag the base scene for reload, log
		/// an analytics sink, deduct gemCost and save.
		/// </summary>
		private void ContinueWithPurchase(StoreItem storeItem)
		{
			QuestManager questManager = Game.GetComponent<QuestManager>();
			IAPManager iapManager = Game.GetComponent<IAPManager>();

			Player player = Game.GetComponent<Player>();

			// Themes use part 1 as the theme name; skins use part 0 as the chef and part 1 as the
			// skin.
			string[] splitItemString = storeItem.id.Split('_');
			int gemCost = storeItem.gemCost;
			if (storeItem.category == "gems")
			{
				Game.instance.loadingOverlay.Show(false);

				// The product is found by parsing the uppercased record id, so each gem-pack id
				// must match a VirtualGood name.
				VirtualGood itemType = MiscUtils.GetEnumByString<VirtualGood>(storeItem.id.ToUpper());
				DebugOverlay.Log("Continuin with purchase of " + itemType, true);

				// The loading overlay shown above is hidden in both callbacks. A successful
				// purchase adds gemReceived, sets areAdsDisabled, logs a business event when a
				// product is returned, refreshes the label and saves.
				iapManager.PurchaseProduct(itemType,
					(id, purchasedProduct) =>
					{
						Game.instance.loadingOverlay.Hide();

						player.currentGemCount = player.currentGemCount + (uint)storeItem.gemReceived;
						player.gameOptions.areAdsDisabled = true;
						gemCost = 0;

						if (purchasedProduct != null)
						{
							// Falls back to "USD" and the record's usdCost when the store gives no
							// currency code. The amount is sent in cents.
							string purchaseCurrencyType = "USD";
							decimal purchasePrice;
							decimal.TryParse(storeItem.usdCost, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out purchasePrice);
							if (purchasedProduct.metadata != null && purchasedProduct.metadata.isoCurrencyCode != null && purchasedProduct.metadata.isoCurrencyCode != string.Empty)
							{
								purchaseCurrencyType = purchasedProduct.metadata.isoCurrencyCode;
								purchasePrice = purchasedProduct.metadata.localizedPrice;
							}

							// The amount in cents, truncated by the cast: 4.99 becomes 499, and
							// 4.999 also becomes 499.
							int purchaseAmount = (int)(purchasePrice * 100);

							GameAnalytics.NewBusinessEvent(currency: purchaseCurrencyType,
														   amount: purchaseAmount,
														   cartType: "Gems",
														   itemId: id,
														   itemType: "item_store");
						}

						UpdateGemCountLabel();

						Player.Save(player, false);
					},
					(reason) =>
					{
						Game.instance.loadingOverlay.Hide();

						string errorMessage = "There was an error with your purchase.";
						// UserCancelled and Unknown show only the generic message. Any other
						// reason is appended, for example "Error code: PaymentDeclined".
						if (reason != "UserCancelled" && reason != "Unknown")
						{
							errorMessage = errorMessage + "\nError code: " + reason;
						}

						NotificationScene.CreateAndShow("ERROR!", errorMessage, "OK");
					});

				return;
			}

			if (storeItem.category == "theme")
			{
				player.currentActiveTheme = splitItemString[1];
				// The whole record id is stored as owned, and the theme becomes active at once.
				player.purchasedThemes.Add(new BaseTheme(storeItem.id));

				ReloadShownCategory();
				_reloadBaseScene = true;
			}
			else if (storeItem.category == "furniture")
			{
				player.purchasedFurnitures.Add(new Furniture(storeItem.id));

				// The quest manager is told about furniture and skin purchases, not themes.
				questManager.HandleStoreQuest(storeItem);

				ReloadShownCategory();
				_reloadBaseScene = true;
			}
			else if (storeItem.category == "skins")
			{
				SkinManager.PurchaseSkin(splitItemString[0], splitItemString[1]);

				questManager.HandleStoreQuest(storeItem);

				ReloadShownCategory();
				_reloadBaseScene = true;
			}

			if (storeItem.category != "gems")
			{
				// The analytics category is the record category with capitalized first letters,
				// for example furniture becomes Furniture.
				GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Gems", storeItem.gemCost, MiscUtils.CapitalizeFirstLetters(storeItem.category), storeItem.id);
			}

			if (gemCost > 0)
			{
				// The balance is unsigned. This relies on OnBuyButtonClicked having confirmed that
				// the balance covers the cost before the confirmation was shown.
				player.currentGemCount = player.currentGemCount - (uint)gemCost;
			}

			UpdateGemCountLabel();

			Player.Save(player, true);

			Wellador.Debug.Log("Clicked " + storeItem.id);
		}

		/// <summary>
		/// Uses the store's currency code and localized price, separated by a space, for example
		/// "EUR 4.99". Without product metadata, it falls back to USD joined directly to the
		/// record's usdCost, for example "USD4.99".
		/// </summary>
		private string GetLocalizedCostString(StoreItem storeItem)
		{
			IAPManager iapManager = Game.GetComponent<IAPManager>();

			string costString = "";

			VirtualGood itemType = MiscUtils.GetEnumByString<VirtualGood>(storeItem.id.ToUpper());
			Product product = iapManager.GetProduct(itemType);

			if (product != null && product.metadata != null)
			{
				costString = product.metadata.isoCurrencyCode + " " + product.metadata.localizedPrice;
			}
			else
			{
				costString = "USD" + storeItem.usdCost;
			}

			return costString;
		}

		private void ReloadShownCategory()
		{
			ShowStoreCategory(_currentStoreCategory);
		}

		/// <summary>
		/// A theme is equipped when id part 1 equals the active theme. A skin is equipped when part
		/// 1 equals the chef's equipped skin. Furniture, gems and any other category return false.
		/// </summary>
		private bool IsStoreItemEquipped(StoreItem storeItem)
		{
			Player player = Game.GetComponent<Player>();
			string[] splitItemString = storeItem.id.Split('_');

			switch (storeItem.category)
			{
				case "theme":
					return (splitItemString != null && player.currentActiveTheme == splitItemString[1]);

				case "furniture":
					break;

				case "skins":
					{
						string chefId = splitItemString[0];
						string skinId = splitItemString[1];

						if (skinId == SkinManager.GetEquippedSkinForChef(chefId))
						{
							return true;
						}
					}
					break;
			}

			return false;
		}

		/// <summary>
		/// Gems and unknown categories return false, so they never show an owned label.
		/// </summary>
		private bool IsStoreItemPurchased(StoreItem storeItem)
		{
			Player player = Game.GetComponent<Player>();

			switch (storeItem.category)
			{
				case "theme":
					return player.HasPurchasedTheme(storeItem.id);

				case "furniture":
					return player.HasPurchasedFurniture(storeItem.id);

				case "skins":
					{
						string[] splitItemString = storeItem.id.Split('_');
						return SkinManager.IsSkinPurchased(splitItemString[0], splitItemString[1]);
					}
			}

			return false;
		}

		private void UpdateGemCountLabel()
		{
			Player player = Game.GetComponent<Player>();
			gemCountLabel.text = player.currentGemCount.ToString();
		}

		/// <summary>
		/// The index is not checked; an index at or past the option count throws.
		/// </summary>
		private TMP_Dropdown.OptionData GetDropdownContent(int index)
		{
			return _dropdownContents[index];
		}

		/// <summary>
		/// Unowned themes come first and owned ones after, each group in record order. For example,
		/// A (owned), B, C (owned) gives B, A, C.
		/// </summary>
		private List<StoreItem> GetThemeStoreItems()
		{
			Player player = Game.GetComponent<Player>();

			var unpurchasedItems = new List<StoreItem>();
			var purchasedItems = new List<StoreItem>();

			foreach (StoreItem item in _themeStoreItems)
			{
				if (player.HasPurchasedTheme(item.id))
				{
					purchasedItems.Add(item);
				}
				else
				{
					unpurchasedItems.Add(item);
				}
			}

			return unpurchasedItems.Concat(purchasedItems).ToList();
		}

		/// <summary>
		/// Finds the theme option by id, then keeps furniture whose id part 1 equals that theme
		/// id's part 1. For example, collectible_forest_bg selects furniture ids whose second part
		/// is forest. Unowned items come first. themeId has to be in _roomThemesList, because
		/// selectedTheme's id is read without a check.
		/// </summary>
		private List<StoreItem> GetFurnitureStoreItems(string themeId)
		{
			DropdownContent selectedTheme = null;
			foreach (var item in _roomThemesList)
			{
				DropdownContent themeItem = (DropdownContent)item;
				if (themeItem == null)
				{
					continue;
				}

				if (themeItem.id == themeId)
				{
					selectedTheme = themeItem;
				}
			}

			string selectedThemeId = selectedTheme.id;

			Player player = Game.GetComponent<Player>();

			var unpurchasedItems = new List<StoreItem>();
			var purchasedItems = new List<StoreItem>();

			foreach (StoreItem item in _furnitureStoreItems)
			{
				string[] splitId = item.id.Split('_');
				// Ids without an underscore are skipped because they have no part 1 to compare.
				if (splitId.Length < 2)
				{
					continue;
				}

				if (splitId[1] == selectedThemeId.Split('_')[1])
				{
					if (player.HasPurchasedFurniture(item.id))
					{
						purchasedItems.Add(item);
					}
					else
					{
						unpurchasedItems.Add(item);
					}
				}
			}

			return unpurchasedItems.Concat(purchasedItems).ToList();
		}

		/// <summary>
		/// Matches on the image name, not the id: the image's second underscore part must equal
		/// chefId exactly. An empty result is only logged and returned.
		/// </summary>
		private List<StoreItem> GetSkinStoreItems(string chefId)
		{
			var store = new List<StoreItem>();

			foreach (StoreItem item in _skinStoreItems)
			{
				Wellador.Debug.LogWarning("Splititng " + item.image);

				string[] splitId = item.image.Split('_');
				if (splitId.Length < 2)
				{
					continue;
				}

				if (splitId[1] == chefId)
				{
					store.Add(item);
				}
			}

			if (store.Count <= 0)
			{
				Wellador.Debug.LogError("Did not get any skin items!");
			}

			return store;
		}

		//Called by UI

		public void OnCategoryButtonClicked(string categoryString)
		{
			// The UI passes the category name in any case; it is uppercased before parsing, so
			// "rooms" selects ROOMS.
			StoreCategory storeCategory = MiscUtils.GetEnumByString<StoreCategory>(categoryString.ToUpper());
			ShowStoreCategory(storeCategory);
		}

		public void OnItemStoreButtonClicked(StoreItem storeItem)
		{
			Wellador.Debug.LogError("Clicked: " + storeItem.name);

			Player player = Game.GetComponent<Player>();

			// Furniture is added and saved without any gem cost. A theme is made active without
			// being saved here.
			if (storeItem.category == "furniture" && !player.HasPurchasedFurniture(storeItem.id))
			{
				player.purchasedFurnitures.Add(new Furniture(storeItem.id));

				Player.Save(player, false);
			}
			else if (storeItem.category == "theme")
			{
				string[] idSplit = storeItem.id.Split('_');
				player.currentActiveTheme = idSplit[1];
			}
		}

		public void OnCloseButtonClicked()
		{
			// Setting NONE stops the ad callback from redrawing a closed store.
			_currentStoreCategory = StoreCategory.NONE;

			if (_reloadBaseScene)
			{
				SceneSwitcher.SwitchToBaseScene(null, true);
			}
			else
			{
				SceneManager.UnloadScene("ItemStoreScene");
			}

			List<string> unloadableBundles = new List<string> {
				BundleType.STORE_SCENE_BUNDLE,
				BundleType.BASE_DEFAULT_BUNDLE,
				BundleType.BASE_FOREST_BUNDLE,
				BundleType.BASE_KINDERGARTEN_BUNDLE,
				BundleType.CHEF_POSES_BUNDLE
			};

			Player player = Game.GetComponent<Player>();

			// While the base scene is current, its active theme's bundle is kept loaded; for
			// example, theme forest keeps base_forest_bundle.
			if (SceneManager.GetCurrentSceneName() == "BaseScene")
			{
				string bundleName = string.Concat("base_", player.currentActiveTheme, "_bundle");
				unloadableBundles.Remove(bundleName);
			}

			// Every unlocked chef is paired with every purchased skin entry. Each skin not
			// equipped on that chef adds a bundle name, for example chef a and skin b give
			// chef_spine_a_b_bundle.
			foreach (string chefId in player.unlockedChefs)
			{
				foreach (PurchasedSkin purchasedSkin in player.purchasedChefSkins)
				{
					string equippedSkinId = SkinManager.GetEquippedSkinForChef(chefId);
					if (equippedSkinId != purchasedSkin.skinId)
					{
						string bundleName = "chef_spine_" + chefId + "_" + purchasedSkin.skinId + "_bundle";
						unloadableBundles.Add(bundleName);
					}
				}
			}

			AssetBundleManager assetBundleManager = Game.GetComponent<AssetBundleManager>();
			foreach (string unloadableBundle in unloadableBundles)
			{
				assetBundleManager.UnloadAssetBundle(unloadableBundle, true);
			}
		}
	}

	/// <summary>
	/// A dropdown option that carries a record id alongside its display text, so a selection can be
	/// mapped back to a theme or chef record.
	/// </summary>
	class DropdownContent : TMP_Dropdown.OptionData
	{
		public string id;

		public DropdownContent(string id, string text)
		{
			this.id = id;
			base.text = text;
		}
	}
}
