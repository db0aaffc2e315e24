/// <summary>
/// What a loading job does: read the rules XML, create the managers, or initialize them.
/// </summary>
public enum AsyncLoadingJobType
{
	XMLReader,
	Create,
	Initialize
}
