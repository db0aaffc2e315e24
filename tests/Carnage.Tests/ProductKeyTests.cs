/*
 * Starts a local game server, sends a product-key redemption through CarnageClient, and pumps
 * engine frames until one of the client's two callbacks fires. An unknown key must come back as a
 * successful call whose result is Failure_KeyUnknown with no redemptions, not as a failed call.
 */
using carnage.client;
using online.common;
using online.common.services.productkey;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	[Collection("Engine")]
	public class ProductKeyTests
	{
		[Fact]
		public void RedeemingThroughTheClientIsRefusedByTheServer()
		{
			EngineLoop.Reset();
			string server = GameServer.Server.Start();
			try
			{
				CarnageClient client = new CarnageClient(Singleton<UnityHttpProvider>.Create(), server + "api/", ClientType.AndroidGoogle, "1");
				RedeemProductKeyResponse answer = null;
				bool failed = false;
				client.OnRedeemProductKeySucceeded += response => answer = response;
				client.OnRedeemProductKeyFailed += code => failed = true;
				client.SetPerCallAuthenticator(Headers.ExternalAuthProvider.Carnage, "player", "1");

				client.RedeemProductKey("ABCDE-FGHIJ-KLMNO");
				// The loop stops at the first callback or after 300 frames of 1/30 s, which is ten
				// simulated seconds.
				for (int i = 0; i < 300 && answer == null && !failed; i++)
				{
					EngineLoop.Frame(1f / 30f);
				}

				Assert.False(failed);
				Assert.NotNull(answer);
				Assert.Equal(RedeemProductKeyResponse.Result.Failure_KeyUnknown, answer.result);
				Assert.Empty(answer.productKeyRedemptions);
			}
			finally
			{
				GameServer.Server.Stop();
			}
		}
	}
}
