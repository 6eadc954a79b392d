using UnityEngine;

/*
 =======================
 TileRecord
 -----------------------
 This is a class that is used to keep track of the individual tile serializable.
 =======================
*/

[System.Serializable]
public class TileRecord
{
	public int Depth,Required;
	public bool Frozen,Enabled,Witched;
    public int Rock;
    public int Walls;
	public TileRecord()
	{
		Depth = 1;
		Required = 3;
		Frozen = false;
        Witched = false;
		Enabled = true;
        Rock = 0;
        Walls = 0;
    }
};
