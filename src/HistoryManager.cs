/*
 * Holds the move history as a JSON array and can replay a supplied array one move at a time.
 * RECORDING is a false constant, so every Add method returns before doing anything. During
 * playback they also return early. StartPlayback swaps in the given array and rewinds the pointer.
 * GetNextMove then reads it forward.
 */
using UnityEngine;
using System.Collections.Generic;

public class HistoryManager
{
	static HistoryManager m_instance;
	
	const bool RECORDING=false;
	
	private HistoryManager ()
	{
		history=new JSONObject(JSONObject.Type.ARRAY);
		
		playback=false;
	}
	
	public static HistoryManager Instance
	{
		get
		{
			if(m_instance==null)
			{
				m_instance=new HistoryManager();
			}
			return m_instance;
		}
	}
	
	bool playback;
	int playbackpointer;
	
	JSONObject history;
	
	public JSONObject History
	{
		get { return this.history;}
	}
	
	public void Reset()
	{
		// Clears whichever array is current, which during playback is the one passed to
		// StartPlayback.
		history.Clear();
	}
	
	public void AddNormalMove(List<crashHex> selectedHexes)
	{
		if(playback)
			return;
		if(!RECORDING)
			return;
	}
	
	public void AddTntMove(crashHex h)
	{
		if(playback)
			return;
		if(!RECORDING)
			return;
	}
	
	public void AddColorizerMove(crashHex h,crashHex.crashHexColor c)
	{
		if(playback)
			return;
		if(!RECORDING)
			return;
	}
	
	public void AddDragonBombMove(crashHex h)
	{
		if(playback)
			return;
		if(!RECORDING)
			return;
	}
	
	public void AddDragonXMove(crashHex h)
	{
		if(playback)
			return;
		if(!RECORDING)
			return;
	}
	
	public void AddDragonGemMove(crashHex h)
	{
		if(playback)
			return;
		if(!RECORDING)
			return;
	}
	
	public void AddDragonLineMove(crashHex h)
	{
		if(playback)
			return;
		if(!RECORDING)
			return;
	}
	
	public void AddDragonPickMove(List<crashHex> selectedhexes)
	{
		if(playback)
			return;
		if(!RECORDING)
			return;
	}
	
	
	/// <summary>
	/// Playback stays on from here, since no shown member sets it back to false.
	/// </summary>
	public void StartPlayback(JSONObject m)
	{
		this.playback=true;
		this.history=m;
		this.playbackpointer=0;
	}
	
	
	/// <summary>
	/// The pointer is not checked against the count, so reading past the last move throws.
	/// </summary>
	public JSONObject GetNextMove()
	{
		JSONObject res=this.history.list[this.playbackpointer];
		this.playbackpointer++;
		return res;
	}
	
	
}
