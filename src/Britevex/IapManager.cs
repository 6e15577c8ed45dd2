/*
 * Sells consumable in-app items through Unity IAP and grants each one only after a billing server
 * has checked its receipt. Initialize builds the catalogue from item rows, and BuyProduct starts a
 * purchase. Unity IAP then calls ProcessPurchase, which leaves the transaction pending and queues
 * it. A coroutine started in Start takes queued requests one at a time and posts each receipt. It
 * hands the verdict to ProcessRecieptValidationResult, which grants the item once the game is
 * loaded and confirms the transaction in both outcomes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Common.Logging;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Britevex
{
    public class IapManager : MonoBehaviour, IStoreListener
    {
        public enum IapStore
        {
            None,
            GooglePlay,
            AppleAppStore
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IapValidationData
        {
            public string Snuid { get; set; }
            public string RawReceipt { get; set; }
            public string TransactionId { get; set; }
            public decimal Price { get; set; }
            public string Currency { get; set; }
            public string H { get; set; }
        }

        /// <summary>
        /// Pairs a purchased product with its item row while the request waits in the validation
        /// queue.
        /// </summary>
        public class IapValidationRequest
        {
            public Product PurchasedProduct;
            public ItemData ItemData;
        }

        public class Receipt
        {
            public string Platform { get; set; }

            public string Store { get; set; }

            public int Uid { get; set; }

            public string Snuid { get; set; }

            public string Payload { get; set; }

            public string Currency { get; set; }

            public decimal Price { get; set; }
        }

        public class ReceiptProduct
        {
            public string ReceiptId;
            public string ProductId;
            public DateTime PurchaseTime;
        }

        /// <summary>
        /// ReceiptProduct, BillingReceiptValidateResult and BillingReplyCode describe the server's
        /// reply. Json.NET matches their member names without regard to case, and the default
        /// StringEnumConverter accepts the reply code as either a name or a number.
        /// </summary>
        public class BillingReceiptValidateResult
        {
            public BillingReplyCode ReplyCode;
            public List<ReceiptProduct> Products;
        }

        public enum BillingReplyCode
        {
            None = 0,
            Success = 1,
            Fail = 0,
            InvalidRequest = -1,
            InvalidReceiptFormat = -2,
            DuplicateReceipt = -3,
            UnknownPurchase = -11,
            UnknownState = -12,
            CanceledPurchase = -13,
            ConsumedPurchase = -14,
            RequestFail = -21,
            InvalidReceipt = -22,
            PosssibleHack = -23,
        }

        private ILog logger;
        private IStoreController storeController;
        private IExtensionProvider storeExtensionProvider;
        /// <summary>
        /// Validation requests wait here in arrival order. curIapValidationRequest is non-null
        /// while one is in flight, which keeps the loop to one request at a time.
        /// </summary>
        private List<IapValidationRequest> iapValidationRequests = new List<IapValidationRequest>();
        private IapValidationRequest curIapValidationRequest;
        private string[] secretKey = new string[] {"SECRET_KEY_PART_1", "SECRET_KEY_PART_2", "SECRET_KEY_PART_3", "SECRET_KEY_PART_4", "SECRET_KEY_PART_5", "SECRET_KEY_PART_6", "SECRET_KEY_PART_7", "SECRET_KEY_PART_8", "SECRET_KEY_PART_9"};

        private void Start()
        {
            logger = new LogSource("IapManager");

            // The validation loop starts here, before Initialize and independently of it.
            StartCoroutine(ProcessValidateInAppPurchase());
        }


        public bool IsInitialized
        {
            // Both fields are set only in OnInitialized, so this is false until Unity IAP finishes
            // initializing, and it remains false after OnInitializeFailed.
            get { return storeController != null && storeExtensionProvider != null; }
        }

        public void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // Only rows with an IapProductId become products. That ID is the catalogue key, and
            // the Google and Apple names, when present, map it to each store's own product
            // identifier.
            foreach (var itemData in ItemData.Table.DataList)
            {
                if (string.IsNullOrEmpty(itemData.IapProductId) == true)
                {
                    continue;
                }

                var ids = new IDs();
                if (string.IsNullOrEmpty(itemData.IapProductNameGoogle) == false)
                {
                    ids.Add(itemData.IapProductNameGoogle, GooglePlay.Name);
                }
                if (string.IsNullOrEmpty(itemData.IapProductNameApple) == false)
                {
                    ids.Add(itemData.IapProductNameApple, AppleAppStore.Name);
                }

                builder.AddProduct(itemData.IapProductId, ProductType.Consumable, ids);
            }

            // Initialization is asynchronous, and buying is refused until OnInitialized has run.
            UnityPurchasing.Initialize(this, builder);
        }

        public bool BuyProductByStoreProductName(string productName)
        {
            var itemData = GetItemDataByStoreProductName(productName);
            if (itemData == null)
            {
                logger.Debug("GetItemDataByStoreProductName : No itemData for " + productName);
                return false;
            }

            // Returns false when no row matches for the current platform, including on platforms
            // that are neither Android nor iOS.
            return BuyProduct(itemData);
        }

        public bool BuyProduct(ItemData itemData)
        {
            string productId = itemData.IapProductId;
            try
            {
                if (IsInitialized)
                {
                    Product product = storeController.products.WithID(productId);
                    if (product != null && product.availableToPurchase)
                    {
                        // The same UTC tick count is logged and passed to the store as the
                        // developer payload.
                        string devPayload = DateTime.UtcNow.Ticks.ToString();
                        G.ActLogManager.PurchaseInit(itemData.Id, product.definition.storeSpecificId, product.definition.storeSpecificId == itemData.IapProductNameGoogle, devPayload);

                        storeController.InitiatePurchase(product, devPayload);

                        // True means only that the store flow has started; the outcome arrives
                        // later through ProcessPurchase or OnPurchaseFailed.
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("BuyProduct exception : " + productId, e);
            }

            // False covers an uninitialized store, an unknown or unavailable product, and any
            // exception thrown while starting the purchase.
            return false;
        }

        public Product GetProduct(ItemData itemData)
        {
            return GetProduct(itemData.IapProductId);
        }

        public Product GetProduct(string iapProductId)
        {
            if (IsInitialized)
            {
                return storeController.products.WithID(iapProductId);
            }

            return null;
        }


        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            logger.Debug("OnInitialized");
            storeController = controller;
            storeExtensionProvider = extensions;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            logger.Debug("OnInitializeFailed " + error.ToString());
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Product p = e.purchasedProduct;
            var itemData = GetItemDataByProduct(p);

            // A purchase without a receipt is logged and completed at once, without validation and
            // without granting the item.
            if (!p.hasReceipt)
            {
                G.ActLogManager.PurchaseProc(itemData.Id, p.definition.storeSpecificId, 0, p.transactionID, string.Empty);

                return PurchaseProcessingResult.Complete;
            }

            string receiptString = p.receipt;
            G.ActLogManager.PurchaseProc(itemData.Id, p.definition.storeSpecificId, 0, p.transactionID, receiptString);

            StartCoroutine(ProcessReceiptValidation(p));

            // Pending keeps the transaction open with Unity IAP until ConfirmPendingPurchase is
            // called after validation.
            return PurchaseProcessingResult.Pending;
        }


        public void OnPurchaseFailed(Product product, PurchaseFailureReason p)
        {
            var itemData = GetItemDataByProduct(product);

            G.ActLogManager.PurchaseProc(itemData.Id, product.definition.storeSpecificId, (byte) p, product.transactionID, string.Empty);

            // A user cancellation is logged but shows no dialog; every other failure reason is
            // shown to the player by name.
            if (p != PurchaseFailureReason.UserCancelled)
            {
                IfConfirmDialog.ShowConfirmDialog(G.StringBag.Translate("#sb(Confirm)"), G.StringBag.TranslateFormat("#sb(FailedIapPurchase)", p.ToString()), G.StringBag.Translate("#sb(OK)"), null);
            }
        }

        /// <summary>
        /// Matches on the catalogue ID, not the store-specific ID, and returns null when no row
        /// matches.
        /// </summary>
        public ItemData GetItemDataByProduct(Product purchasedProduct)
        {
            foreach (var itemData in ItemData.Table.DataList)
            {
                if (itemData.IapProductId == purchasedProduct.definition.id)
                {
                    return itemData;
                }
            }

            return null;
        }

        public ItemData GetItemDataByStoreProductName(string name)
        {
            if (G.IsAndroid)
            {
                foreach (var itemData in ItemData.Table.DataList)
                {
                    if (itemData.IapProductNameGoogle == name)
                    {
                        return itemData;
                    }
                }
            }
            else if (G.IsIOS)
            {
                foreach (var itemData in ItemData.Table.DataList)
                {
                    if (itemData.IapProductNameApple == name)
                    {
                        return itemData;
                    }
                }
            }

            return null;
        }

        public IEnumerator ProcessReceiptValidation(Product purchasedProduct)
        {
            var itemData = GetItemDataByProduct(purchasedProduct);
            // The Unity IAP receipt is a JSON object whose Store field names the store that
            // produced it.
            var jsonDic = MiniJsonExtensions.HashtableFromJson(purchasedProduct.receipt);
            var storeName = jsonDic.GetString("Store", string.Empty);

            if (storeName == GooglePlay.Name || storeName == AppleAppStore.Name)
            {
                // nothing to do
            }
            else if (storeName == FakeStore.Name)
            {
                // nothing to do
            }
            else
            {
                logger.ErrorFormat("Unknown Store : " + storeName);
                // A receipt from an unrecognised store is logged, and the purchase is not queued
                // for validation.
                yield break;
            }

            // Fake-store receipts are queued like real ones and go through the same server check.
            this.iapValidationRequests.Add(new IapValidationRequest() {PurchasedProduct = purchasedProduct, ItemData = itemData});
        }

        IEnumerator ProcessValidateInAppPurchase()
        {
            while (true)
            {
                // Waits a frame while the queue is empty or a request is still in flight.
                if (iapValidationRequests.Count == 0 || curIapValidationRequest != null)
                {
                    yield return null;
                    continue;
                }

                curIapValidationRequest = iapValidationRequests[0];
                iapValidationRequests.RemoveAt(0);

                // Yielding the nested coroutine holds the loop until the HTTP exchange ends. The
                // grant step that this coroutine starts afterwards is not awaited.
                yield return StartCoroutine(RequestInAppPurchaseValidation(curIapValidationRequest));

                curIapValidationRequest = null;
            }
        }

        IEnumerator RequestInAppPurchaseValidation(IapValidationRequest request)
        {
            var product = request.PurchasedProduct;
            var itemData = request.ItemData;

            G.ActLogManager.PurchaseVal(itemData.Id, product.definition.storeSpecificId, 1, 0, product.transactionID, string.Empty);

            var jsonDic = MiniJsonExtensions.HashtableFromJson(product.receipt);

            var iapStore = IapStore.None;
            string receiptPayload = string.Empty;
            // For Google Play, Payload is itself a JSON string, and only its json member is sent.
            // For Apple, Payload is sent as it is. Any other store leaves an empty payload and the
            // store name None.
            if (jsonDic.GetString("Store", string.Empty) == "GooglePlay")
            {
                iapStore = IapStore.GooglePlay;
                var receiptString = jsonDic.GetString("Payload", string.Empty);
                var receiptJsonDic = MiniJsonExtensions.HashtableFromJson(receiptString);
                receiptPayload = receiptJsonDic.GetString("json", string.Empty);
            }
            else if (jsonDic.GetString("Store", string.Empty) == "AppleAppStore")
            {
                iapStore = IapStore.AppleAppStore;
                receiptPayload = jsonDic.GetString("Payload", string.Empty);
            }

            // This object is serialized with the default settings, so Uid, which is always 0, is
            // left out of the request body, and a Price of 0 would be left out too.
            Receipt reciept = new Receipt()
                              {
                                  Platform = G.IsRelease ? "Live" : "Dev",
                                  Store = iapStore.ToString(),
                                  Uid = 0,
                                  Snuid = ExternalServiceManager.GetSnuid(),
                                  Payload = receiptPayload,
                                  Currency = product.metadata.isoCurrencyCode,
                                  Price = product.metadata.localizedPrice,
                              };

            string url = G.BillingServerValidateReceiptUri;
            string dataString = GameDataJsonSerializer.Serialize(reciept);
            // Content-Length is the UTF-8 byte count, which is larger than the character count
            // whenever the body holds non-ASCII text.
            byte[] dataArray = Encoding.UTF8.GetBytes(dataString);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["Accept"] = "application/json";
            headers["Content-Type"] = "application/json";
            headers["Data-Type"] = "json";
            headers["Content-Length"] = dataArray.Length.ToString();

            // Passing a body makes WWW send a POST, and the coroutine polls once a frame until the
            // exchange finishes.
            WWW www = new WWW(url, dataArray, headers);
            while (!www.isDone)
                yield return null;

            G.ActLogManager.PurchaseVal(itemData.Id, product.definition.storeSpecificId, 1, 0, product.transactionID, www.text);
            
            bool isSuccess = true;
            string errorResult = string.Empty;
            // Success needs no transport error, a non-empty body, and a reply whose ReplyCode
            // parses to Success. A reply without ReplyCode keeps the zero value and counts as a
            // failure, and so does any parse exception.
            if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
            {
                try
                {
                    var result = GameDataJsonSerializer.Deserialize<BillingReceiptValidateResult>(www.text);
                    if (result.ReplyCode != BillingReplyCode.Success)
                    {
                        isSuccess = false;
                        errorResult = result.ReplyCode.ToString();
                    }
                }
                catch (Exception ex)
                {
                    isSuccess = false;
                    errorResult = ex.ToString();
                }
            }
            else if (!string.IsNullOrEmpty(www.error))
            {
                isSuccess = false;
                errorResult = www.error;
            }
            else
            {
                isSuccess = false;
                errorResult = "Empty response";
            }

            // The error text is cut to its first 999 characters before logging; for example, a
            // 2,500-character exception trace keeps only characters 0 to 998.
            if (errorResult.Length > 999)
            {
                errorResult = errorResult.Substring(0, 999);
            }

            // The logged step value is 2 for success and 3 for failure, following the earlier
            // entries logged with 1.
            G.ActLogManager.PurchaseVal(itemData.Id, product.definition.storeSpecificId, isSuccess ? (byte) 2 : (byte) 3, 0, product.transactionID, errorResult);

            // This coroutine is started without waiting, so the queue can move on while this
            // request's grant is still waiting for the game to load.
            StartCoroutine(ProcessRecieptValidationResult(product, isSuccess, errorResult));
        }

        IEnumerator ProcessRecieptValidationResult(Product purchasedProduct, bool isSuccess, string error)
        {
            var purcaseItemData = GetItemDataByProduct(purchasedProduct);
            if (purcaseItemData == null)
            {
                // With no item row, only a log entry is written, and the transaction is not
                // confirmed.
                G.ActLogManager.PurchaseFin(0, purchasedProduct.definition.storeSpecificId, isSuccess, 1, purchasedProduct.transactionID);
                yield break;
            }

            if (isSuccess)
            {
                // The grant waits until the main context is loaded, polling once a frame.
                while (!G.MainContext.IsLoaded)
                {
                    yield return null;
                }

                if (G.IsForcedQuit)
                {
                    // A forced quit leaves the transaction pending with the store, because
                    // ConfirmPendingPurchase is never reached.
                    yield break;
                }

                // The item is applied first, and then GeInAppPurchaseSuccessed is raised through
                // the event system with the item's ID.
                G.MainContext.UseFunctionalItem(purcaseItemData);
                G.GameEventSystem.TriggerEvent(new GeInAppPurchaseSuccessed() {ItemDataId = purcaseItemData.Id});

                // Purchase tracking to Tapjoy and to the second tracking service runs only in
                // release builds.
                if (G.IsRelease)
                {
                    G.ExternalServiceManager.TrackPurchaseToTapjoy(purchasedProduct.definition.storeSpecificId, purchasedProduct.metadata.isoCurrencyCode, (double) purchasedProduct.metadata.localizedPrice, null);
                    G.ExternalServiceManager.TrackPurchaseEventToAppsFlyer(purchasedProduct.metadata.localizedPrice.ToString(), purchasedProduct.definition.storeSpecificId, purchasedProduct.metadata.isoCurrencyCode, 1, purchasedProduct.transactionID);
                }

                storeController.ConfirmPendingPurchase(purchasedProduct);
            }
            else
            {
                // A failed validation still confirms the transaction, which closes it without
                // granting the item.
                storeController.ConfirmPendingPurchase(purchasedProduct);
            }

            G.ActLogManager.PurchaseFin(purcaseItemData.Id, purchasedProduct.definition.storeSpecificId, isSuccess, 0, purchasedProduct.transactionID);            
        }
    }
}
