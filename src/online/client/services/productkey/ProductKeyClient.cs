/*
 * Lists products, and lists or redeems keys for the user named by an Authenticator, whose fields
 * go out as headers instead of a session token.
 */
using System.Collections.Specialized;

using online.client.bootstrap;
using online.common.services.productkey;

namespace online.client.services.productkey
{
	public class ProductKeyClient : ServiceClient, IProductKeyClient
	{
		public ProductKeyClient(IHttpProvider http, string baseUrl, NameValueCollection clientHeaders)
			: base(http, baseUrl, clientHeaders)
		{
		}

		public IServiceRequest<GetProductsResponse> GetProducts()
		{
			// The cast selects the session-token overload of Get, which leaves off any session
			// header.
			return Get<GetProductsResponse>("productkeys/products", (string)null);
		}

		public IServiceRequest<GetProductKeyRedemptionsResponse> GetProductKeyRedemptions(Authenticator auth)
		{
			return Get<GetProductKeyRedemptionsResponse>("productkeys/redemptions", auth);
		}

		public IServiceRequest<RedeemProductKeyResponse> RedeemProductKey(Authenticator auth, string prodKey)
		{
			// The key is posted under the JSON name productKey.
			return Post<RedeemProductKeyResponse>("productkeys/redeem", null, new { productKey = prodKey }, auth);
		}
	}
}
