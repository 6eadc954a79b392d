/// <summary>
/// The chance of one item type over a level: its probability, at most max of them, within the
/// level's movements.
/// </summary>
public class ProbabilityManager
{
	public int movements;
	public float probability;
	public int max;

	public ProbabilityManager(int movements, float probability, int max)
	{
		this.movements = movements;
		this.probability = probability;
		this.max = max;
	}
}
