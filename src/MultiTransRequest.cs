using System.Collections.Generic;

/// <summary>
/// Transactions sent together; the listener, where there is one, gets their answers.
/// </summary>
public class MultiTransRequest
{
	public IRestInterfaceListener listener;
	List<TransRequest> requests = new List<TransRequest>();

	public void AddRequest(TransRequest request)
	{
		requests.Add(request);
	}

	public List<TransRequest> Requests
	{
		get { return requests; }
	}
}
