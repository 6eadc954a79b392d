/*
 * Routes random range calls through one instance so that a stored sequence of ints and floats can
 * be replayed in order for reproducible tests. Normally each Range call goes straight to
 * UnityEngine.Random. After StartPlayback loads a JSON object with ints and floats arrays, calls
 * return those values in sequence. GetState writes the lists back in the same shape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Random manager.This serves only for recording/playback as we need to have certain tests reproduce them in a reliable way
/// </summary>
public class RandomManager
{
	private static RandomManager m_instance;
	private List<int> randomInts;
	private List<float> randomFloats;
	private const bool RECORDING = false;
	private bool playback;

	private RandomManager() {
		randomInts = new List<int> ();
		randomFloats = new List<float> ();
		playback = false;
	}

	public static RandomManager Instance {
		get{ 
			if (m_instance == null) {
				m_instance = new RandomManager ();
			}
			return m_instance;
		}

	}
	public void Reset (){
		randomInts.Clear ();
		randomFloats.Clear ();
	}


	private int ipointer;
	private int fpointer;

	/// <summary>
	/// In playback the bounds are ignored and the next stored int is returned, so the list must
	/// hold at least as many values as there are calls. Otherwise Unity's int range is used, which
	/// excludes t.
	/// </summary>
	public int Range (int f, int t){
		int result = 0;
		if (playback) {
			result = randomInts [ipointer];
			ipointer++;
		} else {
			result = UnityEngine.Random.Range (f, t);
		}
		return result;
	}
	public float Range (float f, float t){
		float result = 0;
		if (playback) {
			result = randomFloats [fpointer];
			fpointer++;
		} else {
			result = UnityEngine.Random.Range (f, t);
		}
		return result;
	}


	/// <summary>
	/// Replaces both lists and rewinds both read positions. Playback then stays on, because Reset
	/// clears the lists but not the flag.
	/// </summary>
	public void StartPlayback (JSONObject r){
		randomInts.Clear ();
		randomFloats.Clear ();
		List<JSONObject> iinit = r.GetField("ints").list;
		List<JSONObject> finit = r.GetField("floats").list;
		for (int i=0;i<iinit.Count;i++)
			randomInts.Add ((int)iinit[i].i);
		for (int i=0;i<finit.Count;i++)
			randomFloats.Add (finit[i].f);
		playback = true;
		
        ipointer = 0;
		fpointer = 0;

    }

	public JSONObject GetState (){
		JSONObject result = new JSONObject (JSONObject.Type.OBJECT);
		JSONObject intsj = new JSONObject (JSONObject.Type.ARRAY);
		foreach (int ij in randomInts) {
			intsj.Add (ij);
		}
		result.AddField ("ints", intsj);

		JSONObject floatsj = new JSONObject (JSONObject.Type.ARRAY);
		foreach (float f in randomFloats) {
			floatsj.Add (f);
		}
		result.AddField ("floats", floatsj);

		return result;
	}
}
