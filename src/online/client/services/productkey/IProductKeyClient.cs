/*
 * Client contract for listing products and for listing and redeeming product keys, where each call
 * returns a service request typed by its response.
 */
using online.client.bootstrap;
using online.common.services.productkey;

namespace online.client.services.productkey
{
	public interface IProductKeyClient
	{
		IServiceRequest<GetProductsResponse> GetProducts();

		/// <summary>
		/// Unlike GetProducts, the key calls require an Authenticator.
		/// </summary>
		IServiceRequest<GetProductKeyRedemptionsResponse> GetProductKeyRedemptions(Authenticator auth);

		IServiceRequest<RedeemProductKeyResponse> RedeemProductKey(Authenticator auth, string prodKey);
	}
}
