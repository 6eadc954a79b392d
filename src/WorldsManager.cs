using System.Collections.Generic;

/// <summary>
/// Splits the game's levels into worlds of LEVELSPERWORLD levels each; the current world is the one
/// of the level being played.
/// </summary>
public class WorldsManager
{
	public const int LEVELSPERWORLD = 15;

	static WorldsManager m_instance;

	List<world> worlds;

	private WorldsManager()
	{
		worlds = new List<world>();
		for (int first = 0; first < GameManager.NLEVELS; first += LEVELSPERWORLD)
		{
			worlds.Add(new world(first, first + LEVELSPERWORLD - 1));
		}
	}

	public static WorldsManager Instance
	{
		get
		{
			if (m_instance == null)
				m_instance = new WorldsManager();
			return m_instance;
		}
	}

	public List<world> Worlds
	{
		get { return worlds; }
	}

	public int NLevels
	{
		get { return GameManager.NLEVELS; }
	}

	public int worldIndexFromLevel(int level)
	{
		return level / LEVELSPERWORLD;
	}

	public int currentWorldIndex
	{
		get { return worldIndexFromLevel(GameManager.Instance.CurrentLevelIndex); }
	}

	public world CurrentWorld
	{
		get { return worlds[currentWorldIndex]; }
	}
}
