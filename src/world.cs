/// <summary>
/// A world is the run of levels from firstLevel to lastLevel, both included.
/// </summary>
public class world
{
	public int firstLevel;
	public int lastLevel;

	public world(int first, int last)
	{
		firstLevel = first;
		lastLevel = last;
	}
}
