/// <summary>
/// The answer to a MultiRetrieveRequest, one RetrieveResult per request in the order sent.
/// </summary>
public class MultiRetrieveResult : ResultBase
{
	public MultiRetrieveRequest Request;

	public RetrieveResult GetResult(int i)
	{
		return new RetrieveResult(Response["results"].list[i]);
	}
}
