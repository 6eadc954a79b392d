/*
 * Loads one level's JSON from Resources into a LevelInfo and keeps it as the current level of a
 * lazily created GameManager singleton. Setting CurrentLevelIndex runs ReadLevel at once.
 * ReadLevel builds a fresh LevelInfo with the constructor's defaults and overwrites only the
 * fields present in the file. LevelInfo holds move and time limits, spawn probabilities and caps,
 * star thresholds, spinner belts and per-tile records. InitProbabilityManagers copies movements
 * and the probability and cap fields at the moment it runs, so it belongs after the fields are
 * filled.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LevelInfo
{
    public int movements,time;
    public string intro;
    /// <summary>
    /// Keyed by the field names of the file's "tileinfo" object. ReadLevel fills it with Add, so a
    /// key arriving twice would throw.
    /// </summary>
    public Dictionary<string,TileRecord> tileinfo;
	
    /// <summary>
    /// Each inner list holds the string entries of one belt from the "spinners" array, in file
    /// order. The property hands out this same list, not a copy.
    /// </summary>
    private	List< List<string> > spinners;
    
	public float junkProbability;
	public float timerProbability;
	public int maxTimerCount;
	public float broomProbability;
	public float colorizerProbability;
	
	public int maxJunk;
	public int maxTimers;
	public int maxBrooms;
	public int maxColorizers;
	
	public int initialJunkProbability;
	public int initialTimerProbability;
	public int initialBroomsProbability;
	public int initialColorizersProbability;
	
	public int maxInitialJunks;
	public int maxInitialTimers;
	public int maxInitialBrooms;
	public int maxInitialColorizers;
	
	public int[] stars;
	
	/// <summary>
	/// Stays 5 unless the level file has an "nColors" field.
	/// </summary>
	public int nColors=5;
	
	
	/// <summary>
	/// Everything starts at zero except maxTimerCount and nColors, so a file that omits a field
	/// gets zero. ReadLevel never sets maxTimerCount, so it always stays 5.
	/// </summary>
	public LevelInfo()
	{
		this.maxInitialBrooms=this.maxInitialJunks=this.maxInitialTimers=this.maxInitialColorizers=0;
		
		this.initialBroomsProbability=this.initialJunkProbability=this.initialColorizersProbability=this.initialTimerProbability=0;
		
		this.maxTimerCount=5;
		
		this.timerProbability=this.junkProbability=this.broomProbability=this.colorizerProbability=0.0f;
		
		this.maxJunk=this.maxTimers=this.maxColorizers=this.maxBrooms=0;
		// Exactly three slots, matching the three entries ReadLevel copies from "stars".
		this.stars=new int[]{0,0,0};
		this.tileinfo =new Dictionary<string, TileRecord>();
		this.spinners =new List<List<string>>();
	}
	
	
	
	public ProbabilityManager junkPManager, timerPManager,broomPManager,colorizerPManager;
	/// <summary>
	/// Each call replaces all four managers with new ones built from the current field values.
	/// </summary>
	public void InitProbabilityManagers()
	{
		junkPManager=new ProbabilityManager(movements,junkProbability,maxJunk);
		timerPManager=new ProbabilityManager(movements,timerProbability,maxTimers);
		broomPManager=new ProbabilityManager(movements,broomProbability,maxBrooms);
		colorizerPManager=new ProbabilityManager(movements,colorizerProbability,maxColorizers);
	}
	
	public List<List<string>> Spinners
	{
		get{return spinners;}
	}
	
	/// <summary>
	/// Starts at 63 and adjusts once per tile record. A disabled tile and a depth-0 tile each
	/// remove one, so a disabled depth-0 tile removes two. Depth above 1 adds Depth-1. Example: one
	/// tile of depth 3 plus one disabled tile of depth 1 gives 63+2-1 = 64. Tiles without a record
	/// change nothing.
	/// </summary>
	public int TotalHeight()
	{
		int sum=63;
		foreach(TileRecord tr in tileinfo.Values)
		{
			if(!tr.Enabled)
				sum--;
			if(tr.Depth==0)
				sum--;
			else
				if(tr.Depth>1)
					sum+=tr.Depth-1;
			
		}
		return sum;
	}
}

public class GameManager{
	public static int GameID=3;
	
	static GameManager m_instance;
	
	
	private GameManager()
	{
		levelToGoWhenEnteringMap=-1;
	}
	
	private LevelInfo levelInfo;
	
	int currentLevelIndex;
	public int CurrentLevelIndex
	{
		get { return currentLevelIndex;}
		// Every assignment reloads the level, even when the value is unchanged.
		set
		{
			currentLevelIndex=value;
			this.ReadLevel();
		}
	}
	
	
	
	
	public int levelExtraMoves=0,levelExtraTnts=0, levelExtraColorizers=0;
	public bool mapFromGame=false;
	
	public int levelToGoWhenEnteringMap;
	
	public string sceneToReturn;
	
	public const int NLEVELS=150;
	
	
	public static GameManager Instance
	{
		get
		{
			if(m_instance==null)
				m_instance=new GameManager();
			return m_instance;
		}
	}
	
	public LevelMetrics levelMetrics=null;

	
	/// <summary>
	/// Null until CurrentLevelIndex has been set once.
	/// </summary>
	public LevelInfo CurrentLevelInfo{
		get{
			return levelInfo;
		}
	}
	
	private void ReadLevel()
	{
		// Index 12 loads "levels/l12". If no such asset exists, lfile is null and the next line
		// throws.
		TextAsset lfile=Resources.Load<TextAsset>("levels/l"+ currentLevelIndex.ToString());
		Debug.Log(lfile.text);
		JSONObject obj=new JSONObject(lfile.text);
		// A new LevelInfo on every load, so nothing carries over from the previous level.
		levelInfo=new LevelInfo();
		if(obj.HasField("movements"))
		{
			levelInfo.movements=(int)obj["movements"].i;
		}
		if(obj.HasField("nColors"))
		{
			levelInfo.nColors=(int)obj["nColors"].i;
		}
		if(obj.HasField("time"))
		{
			levelInfo.time=(int)obj["time"].i;
		}
		if(obj.HasField("intro"))
		{
			levelInfo.intro=obj["intro"].str;
		}
		if(obj.HasField("junkProbability"))
		{
			levelInfo.junkProbability=obj["junkProbability"].f;
		}
		if(obj.HasField("timerProbability"))
		{
			levelInfo.timerProbability=obj["timerProbability"].f;
		}
		// The file's "tntProbability" and "maxTnt" keys fill the broom fields.
		if(obj.HasField("tntProbability"))
		{
			levelInfo.broomProbability=obj["tntProbability"].f;
		}
		if(obj.HasField("colorizerProbability"))
		{
			levelInfo.colorizerProbability=obj["colorizerProbability"].f;
		}
		if(obj.HasField("maxJunk"))
		{
			levelInfo.maxJunk=(int)obj["maxJunk"].i;
		}
		if(obj.HasField("maxTimers"))
		{
			levelInfo.maxTimers=(int)obj["maxTimers"].i;
		}
		if(obj.HasField("maxTnt"))
		{
			levelInfo.maxBrooms=(int)obj["maxTnt"].i;
		}
		if(obj.HasField("maxColorizers"))
		{
			levelInfo.maxColorizers=(int)obj["maxColorizers"].i;
		}
		if(obj.HasField("initialJunkProbability"))
		{
			levelInfo.initialJunkProbability=(int)obj["initialJunkProbability"].i;
		}
		
		if(obj.HasField("initialTimerProbability"))
		{
			levelInfo.initialTimerProbability=(int)obj["initialTimerProbability"].i;
		}
		
		if(obj.HasField("initialBroomProbability"))
		{
			levelInfo.initialBroomsProbability=(int)obj["initialBroomProbability"].i;
		}
		
		if(obj.HasField("initialColorizerProbability"))
		{
			levelInfo.initialColorizersProbability=(int)obj["initialColorizerProbability"].i;
		}
		
		if(obj.HasField("initialJunkMax"))
		{
			levelInfo.maxInitialJunks=(int)obj["initialJunkMax"].i;
		}
		if(obj.HasField("initialTimerMax"))
		{
			levelInfo.maxInitialTimers=(int)obj["initialTimerMax"].i;
		}
		if(obj.HasField("initialBroomMax"))
		{
			levelInfo.maxInitialBrooms=(int)obj["initialBroomMax"].i;
		}
		if(obj.HasField("initialColorizerMax"))
		{
			levelInfo.maxInitialColorizers=(int)obj["initialColorizerMax"].i;
		}
		// Each belt's list is added to Spinners before its entries are filled, which keeps the
		// belts in file order.
		if(obj.HasField("spinners"))
		{
			JSONObject spinners=obj["spinners"];
			List<JSONObject> belts=spinners.list;
			foreach(JSONObject belt in belts)
			{
				List<string> belt_tiles=new List<string>();
				levelInfo.Spinners.Add(belt_tiles);
				foreach(JSONObject tile in belt.list)
				{
					belt_tiles.Add(tile.str);
				}
			}
		}
		if(obj.HasField("stars"))
		{
			// Copies only the first three entries. An array with fewer than three entries throws
			// out of range.
			List<JSONObject> starinfo=obj["stars"].list;
			for(int i=0;i<3;i++)
			{
				levelInfo.stars[i]=(int)starinfo[i].i;
			}
		}
		// Tile fields missing from the file keep TileRecord's defaults. "bubbled" sets Witched and
		// "req" sets Required.
		if(obj.HasField("tileinfo"))
		{
			JSONObject info=obj["tileinfo"];
			for(int i=0;i<info.keys.Count;i++)
			{
				JSONObject current=info[info.keys[i]];
				
				TileRecord tr=new TileRecord();
				
				if(current.HasField("enabled"))
				{
					tr.Enabled=current["enabled"].b;
				}
				if(current.HasField("frozen"))
				{
					tr.Frozen=current["frozen"].b;
				}
				if(current.HasField("bubbled"))
				{
					tr.Witched=current["bubbled"].b;
				}
				if(current.HasField("depth"))
				{
					tr.Depth=(int)current["depth"].i;
				}
				if(current.HasField("req"))
				{
					tr.Required=(int)current["req"].i;
				}
				if(current.HasField("rock"))
				{
					tr.Rock=(int)current["rock"].i;
				}
				if(current.HasField("walls"))
				{
					tr.Walls=(int)current["walls"].i;
				}
				levelInfo.tileinfo.Add(info.keys[i],tr);
			}
		}
	}
}
