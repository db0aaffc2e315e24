/*
 * Stands in for a payment store when running in the Unity editor. Payments are always allowed, and
 * every Wargear with a nonzero cash price is listed as a product. Purchases, consumes and restores
 * all report success. A purchase sets a deadline three seconds ahead, and a coroutine checks it
 * once per frame before reporting success.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class EditorStore : TalviNia.StoreCallbacks {

	private float m_purchaseTime;

	public override void Initialize()
	{
	}
	
	public override void Destroy()
	{
	}
	
	public override bool CanMakePayments() 
	{
		return true;
	}
	
	public override bool HasProductInventory(string productID)
	{
		return false;
	}
	
	/// <summary>
	/// Call back the exact thing that our steam instance does because all it does it call RequestSteamItemProductInfo.
	/// </summary>
	/// <param name="productIdentifiers"></param>
	/// <param name="callback"></param>
	public override void RequestProductInfo ( string[] productIdentifiers, RequestProductInfoCallback callback )
	{
		List<Rules.Wargear> allGear = Rules.RulesManager.Instance ().GetAllOfType<Rules.Wargear> ();
				
		List<TalviNia.StoreManager.StoreProduct> products = new List<TalviNia.StoreManager.StoreProduct> ();
		
		foreach (Rules.Wargear w in allGear) {
			
			// Gear priced at 0 is skipped, so free items never appear as products.
			if( w.cashprice != 0 )
			{
				TalviNia.StoreManager.StoreProduct product = new TalviNia.StoreManager.StoreProduct ();
				
				// The identifier is the lowercased gear name, so "Sword" becomes "sword".
				product.identifier = w.name.ToLower ();
				
				product.cost = w.cashprice;
				// A cashprice of 5 gives the display string "$5".
				product.price = "$" + w.cashprice.ToString ();
				product.currencyCode = "SIM";
				
				products.Add (product);
			}
		}
		
		callback.Invoke (products);	
	}
	
	public override void PurchaseProduct( string uniqueid, PurchaseProductCallback callback )
	{
		// All pending purchases share this one field, so a second call delays both coroutines to
		// the newer deadline.
		m_purchaseTime = Time.time + 3;

		StartCoroutine( FakePurchase( uniqueid, callback ) );
	}

	public IEnumerator FakePurchase( string uniqueid, PurchaseProductCallback callback )
	{
		while( Time.time < m_purchaseTime )
		{
			yield return new WaitForEndOfFrame();
		}

		callback.Invoke(uniqueid, TalviNia.StoreManager.PurchaseState.Successful);

		yield return null ;
	}
	
	public override void ConsumeProduct(string uniqueid, ConsumeProductCallback callback) 
	{
		callback.Invoke(uniqueid, true);
	}
	
	public override void RestoreAllPurchases( string[] productIdentifiers, PurchaseProductCallback callback, AllProductsRestoredCallback callback2) 
	{
		callback.Invoke(string.Empty, TalviNia.StoreManager.PurchaseState.Successful);
	}		
	
	public override string GetPaymentProvider()
	{
		return "UnityEditor";
	}
}
