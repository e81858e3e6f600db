/*
 * Android store manager. When the client connects, it caches each product's price in local and
 * global lookup tables. When a transaction is purchased, it sends the Google Play purchase JSON
 * and signature, together with the values cached for the SKU, to server-side validation. The
 * validation callback either finishes the transaction through the base class or finishes it with
 * the store and shows the validation error popup. Deferred and failed transactions go straight to
 * the base error path.
 */
using System;
using System.Collections.Generic;
using SA.CrossPlatform.InApp;
using SA.Foundation.Templates;
using UnityEngine;
using SA.FirebaseWrapper;
using SA.Android.Vending.Billing;

public class AndroidStoreManager : AbstractStoreManager
{
	public static Dictionary<string, string> storePriceList = new Dictionary<string, string>();
	public static Dictionary<string, float> storePriceOnlyList = new Dictionary<string, float>();

	/// <summary>
	/// Product Ids that OnProcessingConsumeProduct consumes after starting validation.
	/// </summary>
	private List<string> Cunsumable;

	public AndroidStoreManager()
	{
		Cunsumable = new List<string>
		{
			"com.milestone.sx18.inapp.001",
			"com.milestone.sx18.inapp.002",
			"com.milestone.sx18.inapp.003",
			"com.milestone.sx18.inapp.004",
			"com.milestone.sx18.inapp.005",
			"com.milestone.sx18.inapp.006",
			"com.milestone.sx18.inapp.007",
			"com.milestone.sx18.inapp.008",
			"com.milestone.sx18.inapp.009",
			"com.milestone.sx18.inapp.010",
			"com.milestone.sx18.inapp.011",
			"com.milestone.sx18.inapp.012",
			"com.milestone.sx18.inapp.048",
			"com.milestone.sx18.inapp.049",
			"com.milestone.sx18.inapp.050",
			"com.milestone.sx18.inapp.051",
		};
	}

	public override void OnRestoreTransactionsComplete(SA_Result result)
	{
	}


	public override void OnTransactionUpdated(UM_iTransaction transaction)
	{
		switch (transaction.State)
		{
			case UM_TransactionState.Purchased:
				UnityEngine.Debug.Log("[STORE] Purchased " + transaction.ProductId);
				m_transaction = transaction;

				// The test SKU skips the server and is reported as validated directly.
				if (m_purchasedSku.Equals("android.test.purchased"))
				{
					onValidateAndroid(true, "fake result");
				}
				else
				{
					// Both lookups throw KeyNotFoundException if OnStoreKitInitComplete did not
					// cache the SKU.
					string currency = storePriceList[m_purchasedSku];
					float price = storePriceOnlyList[m_purchasedSku];
					AN_Purchase purchase = AN_Billing.Inventory.GetPurchaseByProductId(m_purchasedSku);
					PlayfabManager.validateAndroidPurchase(purchase.OriginalJson,
						purchase.Signature, currency, price, onValidateAndroid);
				}
				break;

			case UM_TransactionState.Deferred:
				UnityEngine.Debug.Log("[STORE] Deferred");
				PurchaseError();
				break;

			case UM_TransactionState.Failed:
				UnityEngine.Debug.Log("[STORE] Failed");
				PurchaseError();
				break;
		}
		// Logged for every state, including ones the switch ignores.
		UnityEngine.Debug.LogError("[STORE MANAGER] OnTransactionUpdated " + m_purchasedSku);
	}

	public override void Restore()
	{
	}

	protected override void OnStoreKitInitComplete(SA_Result result)
	{

		UnityEngine.Debug.Log("[STORE MANAGER] OnBillingConnected");


		UnityEngine.Debug.Log("[STORE MANAGER] " + UM_InAppService.Client.Products.Count);
		// Dictionary.Add throws on a repeated Id, so this loop expects each product Id to be
		// absent from all four tables.
		foreach (UM_iProduct pr in UM_InAppService.Client.Products)
		{
			storePriceOnlyList.Add(pr.Id, pr.PriceInMicros * 10000);
			storePriceList.Add(pr.Id, pr.Price);
			GlobalStoreManager.storePriceOnlyList.Add(pr.Id, pr.PriceInMicros * 10000);
			GlobalStoreManager.storePriceList.Add(pr.Id, pr.Price);
		}
	}

	private void OnProcessingConsumeProduct(UM_iTransaction transaction) 
	{
		UnityEngine.Debug.LogError("[STORE MANAGER] OnProcessingConsumeProduct " + transaction.ProductId);
		AN_Purchase purchase = AN_Billing.Inventory.GetPurchaseByProductId(transaction.ProductId);

		string currency = AN_Billing.Inventory.GetProductById(transaction.ProductId).PriceCurrencyCode;
		float price = AN_Billing.Inventory.GetProductById(transaction.ProductId).PriceAmountMicros * 100;
		PlayfabManager.validateAndroidPurchase(purchase.OriginalJson, purchase.Signature, currency, price, onValidateAndroid);
		// Consumption is requested right after validation starts, without waiting for its result.
		if(Cunsumable.Contains(transaction.ProductId))
		{
		AN_Billing.Consume(purchase, (SA_Result result) => { });
		}
	}

	//	-----------------------------------//
	//------------- VALIDATION -------------//
	//------------------  -----------------//

	void onValidateAndroid(bool success, string results)
	{
		// The loading indicator is removed for both outcomes; the test SKU path also ends here.
		MenuNavigationManager.Instance.removeLoading();
		UnityEngine.Debug.Log(" [VALIDATION] onValidateAndroid: " + success + " " + results);
		
		if (success)
		{
			FinishTransaction();
		}
		else
		{
			UnityEngine.Debug.Log(" [VALIDATION] validation Error: " + results);
			// On failure the transaction is still finished with the store before the error popup
			// and the reset of the shared fields.
			UM_InAppService.Client.FinishTransaction(m_transaction);
			PurchaseErrorValidation();
		}
	}

	public override void FireCallback(string _sku)
	{
		base.FireCallback(_sku);

		Dictionary<string, object> aux = new Dictionary<string, object>();
		aux.Add("ITEM_ID", _sku);
		// The event name is the SKU itself.
		FirebaseWrapper.Instance.Analytics.LogEvent(_sku);
	}
}
