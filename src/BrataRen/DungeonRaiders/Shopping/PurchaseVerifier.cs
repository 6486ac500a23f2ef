/*
 * Sends a store purchase to a verification server and reports the result through a callback. It
 * gathers the app id from the analytics context, the receipt token and signature from the
 * purchase, and the user id, then packs them into a receipt. A revenue event is attached,
 * serialized as JSON and then Base64. The verifier answers asynchronously, and onComplete receives
 * its true or false result either way.
 */
using BrataRen.CityMerge;
using BrataRen.Framework.Context;
using BrataRen.Framework.CoroutineController;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.UserService;
using BrataRen.Framework.Services.Verification;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BrataRen.DungeonRaiders.Shopping
{
    public class PurchaseVerifier
    {
        public PurchaseVerifier()
        {
        }

        public void VerifyPurchase(StoreItemData storeItem, string transactionId, Action<bool> onComplete)
        {
            // The verifier is always created for the ios platform.
            GGLogger.GetLogWriter("Global").Info("Attempting verification");

            // Create verifier
            IVerifier verifier = VerifierFactory.create("ios",new CoroutineContollerImpl());
            if (verifier == null)
                return;

            // applicationId
            string applicationId = (string)Context.GetInstance().GetData(AnalyticsServiceConstants.CONTEXT_NAME, AnalyticsServiceConstants.APPLICATION_ID);
            //base64EncodedReceipt
            string Base64EncodedReceipt = null;

                // The purchase token is sent as the receipt exactly as given; the log records only
                // whether it is present.
                Base64EncodedReceipt = storeItem.purchaseData.purchaseToken;
                Debug.Log("Base64 receipt: " + (string.IsNullOrEmpty(Base64EncodedReceipt) ? "missing" : "present"));

                
            //userId
            string userId = ServiceLocator.Instance.GetService<IUserService>().GetUserID();

            // receipt data
            Dictionary<string, string> _data = new Dictionary<string,string>() {
                {"appId",applicationId},
                {"bundleId",Application.identifier},
                {"appVersion",VersionManager.APP_VERSION},
                {"userId",userId},
                {"productId",storeItem.id},
                {"receipt",Base64EncodedReceipt},
                {"signature",storeItem.purchaseData.signature}
            };

            // The analytics event uses the store's product id, local price and currency plus the
            // transaction id, while the receipt uses storeItem.id as its product.
            Dictionary<string, string> _eventData = new Dictionary<string, string>()
            {
                {"sku",storeItem.storeData.productId},
                { "local_amount",storeItem.storeData.price},
                { "local_currency",storeItem.storeData.priceCurrencyCode},
                { "transactionID",transactionId},
                {"receipt",Base64EncodedReceipt},
                {"signature",storeItem.purchaseData.signature}
            };
            // Data object
            string data = null;
            // The analytics service builds the revenue event from the tier price and this data;
            // the as cast yields null if it returns another type.
            BrataRen.Framework.Services.Analytics.Event ev = ServiceLocator.Instance.GetService<AnalyticsService>().CreateServerRevenueEvent("GramAnalytics", storeItem.tierPrice, _eventData) as BrataRen.Framework.Services.Analytics.Event;

            // The event is serialized to JSON, encoded as UTF-8 bytes and then as Base64, and
            // passed to Verify as its last argument.
            data = Newtonsoft.Json.JsonConvert.SerializeObject(ev);
        
            // Data base64 encoded
            string BASE64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(data));

            // Create receipt object
            IReceipt receipt = verifier.createReceiptFromDictionary(_data);

            GGLogger.GetLogWriter("Global").Info("Begin verification at url: " + verifier.GetApiUrl());
            GGLogger.GetLogWriter("Global").Info("Verification Data:");
            foreach (KeyValuePair<string, string> kvp in _data)
            {
                // Receipt and signature values are masked in the log; every other field is written
                // as is.
                string value = (kvp.Key == "receipt" || kvp.Key == "signature") ? "***" : kvp.Value;
                GGLogger.GetLogWriter("Global").Info(string.Format("Key: {0} Value: {1}", kvp.Key, value));
            }
            verifier.Verify(receipt, (isVerified, error) =>
                {
                    if (isVerified)
                    {
                        GGLogger.GetLogWriter("Global").Info("Verification successfull.");
                        Debug.Log("Verification successfull");

                        if (onComplete != null)
                            onComplete(isVerified);
                    }
                    else
                    {
                        // error is read only on failure, so the verifier must supply one whenever
                        // isVerified is false.
                        GGLogger.GetLogWriter("Global").Info(error.type + " " + error.message);

                        if (onComplete != null)
                            onComplete(isVerified);
                    }
                },BASE64);
        }
    }
}
