using System.Collections.Generic;

/// <summary>
/// Retrieve requests sent together; the listener gets one result for all, and the tag tells the
/// listener which of its requests answered.
/// </summary>
public class MultiRetrieveRequest
{
	public int tag;
	public IRestInterfaceListener listener;
	List<RetrieveRequest> requests = new List<RetrieveRequest>();

	public void AddRequest(RetrieveRequest request)
	{
		requests.Add(request);
	}

	public List<RetrieveRequest> Requests
	{
		get { return requests; }
	}
}
