/*
 * The id of the created match, under which its reports are later posted.
 */
namespace online.common.services.matches
{
	public class CreateMatchResponse
	{
		public string matchId;
	}
}
