using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PelreTor;

namespace TalviNia
{
	public class StoreManager : Singleton<StoreManager> 
	{		
		//Member Variables
		private StoreCallbacks m_storeCallbacks;
		private List<StoreProduct> m_availableProducts; 

		//Callback Handles
		private PurchaseProductCallback   m_purchaseProductCallback;
		private ProductsInitializedCallback m_productsInitializedCallback;
		
		public delegate void ProductsInitializedCallback( int numProductsFound );
		public delegate void PurchaseProductCallback( string uniqueid, PurchaseState response ); 
		
		public enum PurchaseState 
		{ 
			Successful, Failed, Cancelled, AlreadyOwned
		}

        public delegate void SetupStoreCallback(ProductsInitializedCallback callback);
		
		/// <summary>
		/// Initialize the store with the specific list of items we'll be selling,
		/// and the callback we'll call after attempting to initialize those items.
		/// </summary>
        public void Initialize(StoreCallbacks storeCallbacks, string[] productIdentifiers, ProductsInitializedCallback callback)
        {
            m_storeCallbacks = storeCallbacks;
		
            m_productsInitializedCallback = callback;
			
            m_storeCallbacks.Initialize();
			
			//Only request product info if the store has initialized correctly
			if (CanMakePayments())
			{
            m_storeCallbacks.RequestProductInfo( productIdentifiers, new StoreCallbacks.RequestProductInfoCallback(RequestProductInfoCB));
			}
			else
			{
					RequestProductInfoCB(null);
			}
		}
		
		/// <summary>
		/// Allows the setting up of callbacks to process long-lasting transactions that may
		/// be interrupted. The method calls an internal method to populate the callbacks,
		/// as the platform specific callback is defined internally in either the iOS or
		/// Android stores.
		/// </summary>
		public void InitializeTransactionDataCallbacks (StoreCallbacks.StoreTransactionDataCallback storeCallback, 
		                                                StoreCallbacks.UpdateTransactionDataCallback updateCallback,
		                                                StoreCallbacks.SaveTransactionDataCallback saveCallback,
		                                                StoreCallbacks.SetupForRevalidationCallback revalidationCallback)
		{
			m_storeCallbacks.InitializeTransactionDataCallbacks(storeCallback, updateCallback, saveCallback, revalidationCallback);
		}

        public void SetPurchaseCallback(PurchaseProductCallback callback)
        {
            m_purchaseProductCallback = callback;
            // Passes this manager's forwarding method, so the store's "keep the first callback"
            // rule still sends results to the latest caller stored here.
            m_storeCallbacks.SetPurchaseCallback(new StoreCallbacks.PurchaseProductCallback(PurchaseProductCB));
        }
		
		/// <summary>
		/// Calls to initialize the revalidation of a transaction
		/// </summary>
		public void RevalidateTransaction (StoredTransaction trans, StoreCallbacks.RevalidationCompleteCallback revalidationCompleteCallback)
		{
			m_storeCallbacks.RevalidateTransaction (trans, revalidationCompleteCallback);
		}

        public void CleanUp()
        {
            m_storeCallbacks.Destroy();
        }

		public bool CanMakePayments()
		{
			return m_storeCallbacks.CanMakePayments();
		}

        public StoreProduct GetProductInfo( string productID )
        {
            if( m_availableProducts != null )
			{
            	foreach(StoreProduct testProductInfo in m_availableProducts)
            	{
                	// Case-insensitive, since Google store identifiers are lower case.
                	if( testProductInfo.identifier.ToLower().Equals( productID.ToLower() ) )
                	{
                    	return testProductInfo;
                	}
				}
            }
            
            return null;
        }
		/// <summary>
		/// Begins a product transaction for the given item ID.
		/// </summary>
        public void PurchaseProduct(string uniqueid, PurchaseProductCallback callback)
        {
            m_purchaseProductCallback = callback;

            m_storeCallbacks.PurchaseProduct(uniqueid, new StoreCallbacks.PurchaseProductCallback(PurchaseProductCB));
        }
		
		/// <summary>
		/// Consumes the product so that it can be purchased again.
		/// </summary>
        public void ConsumeProduct(string uniqueid, StoreCallbacks.ConsumeProductCallback callback)
        {
            m_storeCallbacks.ConsumeProduct(uniqueid, callback);
        }

        public void RestoreAllProductPurchases(string[] productIdentifiers, PurchaseProductCallback callback, StoreCallbacks.AllProductsRestoredCallback allProductsCB)
        {
            m_purchaseProductCallback = callback;
            m_storeCallbacks.RestoreAllPurchases(productIdentifiers, new StoreCallbacks.PurchaseProductCallback(PurchaseProductCB), allProductsCB);
        }
		
		public string GetPaymentProvider()
		{
			return m_storeCallbacks.GetPaymentProvider();
		}
		
		public bool HasProductInventory(string productId)
		{
			return m_storeCallbacks.HasProductInventory(productId);
		}
		
		private void RequestProductInfoCB(List<StoreProduct> products)
		{			
			string currencycode = string.Empty;
			
			if (products != null)
			{
				foreach( StoreProduct info in products )
				{
					// A product named "currencycode" carries the numeric currency code in its
					// price string; every non-digit is removed before parsing, and int.Parse
					// throws if no digits remain.
					if (info.identifier.Equals("currencycode"))
					{
						string numberMatch = System.Text.RegularExpressions.Regex.Replace (info.price, "[^0-9]", string.Empty);
	                    int code = int.Parse(numberMatch);
	                    currencycode = RealCurrency.GetCurrencyCodeFromNumber( code );
					}				
					else
					{
						//Get actaul price value and store it
						info.cost = ParseCurrencyString( info.price );
					}
				}		
				
				if (!string.IsNullOrEmpty(currencycode))
				{
					foreach( StoreProduct info in products )
					{
						// Applied to every product, including the "currencycode" entry itself.
						info.currencyCode = currencycode;
					}
				}
			}
			
			if (products != null)
			{
				m_availableProducts = products;
            	// The callback is required; it is called without a null check on both branches.
            	m_productsInitializedCallback( products.Count );
			}
			else
			{
				m_availableProducts = new List<StoreProduct>();
            	m_productsInitializedCallback( 0 );
			}
		}
		/// <summary>
		/// Rebuilds the number with a dot only before the final two-digit group, e.g. "1.234,56" →
		/// parts 1,234,56 → "1234.56". If the last part is not two digits long, no dot is added:
		/// "12.5" gives 125.
		/// </summary>
		private float ParseCurrencyString(string s)
		{
			//Get the float value of the currency string
			float realCurrencyFloat = 0;
			
			//match only Numbers , and .
            s = Regex.Replace(s, "[^0-9.,]", string.Empty);
			
			//replace , for .
			s = Regex.Replace(s, ",", ".");
		
			//split
			string[] thearray = s.Split('.');
			s = string.Empty;
			
			//put back together backwards
			for (int i = thearray.Length -1; i >= 0; i--)
			{
				if (s.Length == 2)
				{
					s = thearray[i] + "." + s;
					
				}
				else			
					s = thearray[i] + s;
			}
			
			//convert it
			Single.TryParse(s, out realCurrencyFloat);
			
			return realCurrencyFloat;
		}
		
		private void PurchaseProductCB(string uniqueid, PurchaseState response)
		{
			// Throws if a purchase result arrives before any purchase, restore or
			// SetPurchaseCallback has set this.
			m_purchaseProductCallback( uniqueid, response );
		}
		
		public class StoreProduct
		{
			public string identifier;
			public string currencyCode;
			public string price;
			public float cost;		
		}
	}

    
}
