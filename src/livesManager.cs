/*
 * Counts the player's lives up to MAXLIVES and saves them to PlayerPrefs. It regains lives over
 * time from a saved regeneration start, stored as ticks with "0" meaning none. It also keeps an
 * immunity window saved the same way. The constructor restores both and catches up any lives
 * earned while the app was closed. Each change to the count notifies the registered listeners.
 */
using UnityEngine;
using System;
using VoxelBusters.NativePlugins;
using System.Collections.Generic;

public class livesManager
{
	int _currentLives;
	
	/// <summary>
	/// Minutes per life, taken from the remote array at the current world index and clamped to its
	/// last entry. Example: with three entries and world 5, entry 2 is used. An empty array gives
	/// index -1 and throws.
	/// </summary>
	int _regenerationInterval;
	
	static livesManager m_instance;
	
	DateTime _regenerationStartTime;
	bool _isRegenerating;
	
	DateTime _liveShieldUntil;
	
	public const int MAXLIVES=5;
	
	List<iLivesManagerListener> delegates;
	
	
	private livesManager ()
	{
		int worldIndex=WorldsManager.Instance.currentWorldIndex;
		int[] regtimesArray=RemoteSettingsManager.Instance.LifeRegenerationIntervals;
		if(worldIndex>= regtimesArray.Length)
			worldIndex=regtimesArray.Length-1;
		this._regenerationInterval=regtimesArray[worldIndex];
		delegates=new List<iLivesManagerListener>();
		// A first run starts with MAXLIVES.
		_currentLives=PlayerPrefs.GetInt("currentLives",MAXLIVES);
		
		long immUntill=Convert.ToInt64(PlayerPrefs.GetString("immuneUntill","0"));
		// A stored shield that has already expired is cleared here and in PlayerPrefs.
		if(immUntill>0)
		{
			this._liveShieldUntil=new DateTime(immUntill);
			if(DateTime.Now>this._liveShieldUntil)
			{
				this._liveShieldUntil=DateTime.MinValue;
				PlayerPrefs.SetString("immuneUntill","0");
			}
		}
		else
		{
			this._liveShieldUntil=DateTime.MinValue;
		}
		
		long regenerationStart=Convert.ToInt64(PlayerPrefs.GetString("regenerationStartTime","0"));
		if(regenerationStart>0)
		{
			_regenerationStartTime=new DateTime(regenerationStart);
			_isRegenerating=true;
			CheckRegeneration();
		}
		else
			ClearRegeneration();
	}
	
	public static livesManager Instance
	{
		get
		{
			if(m_instance==null)
				m_instance=new livesManager();
			return m_instance; 
		}
	}
	
	/// <summary>
	/// Whole intervals since the start become lives. Example: with a 30-minute interval and 75
	/// minutes elapsed, 2 lives are added and the start moves forward 60 minutes, keeping the 15
	/// minutes of progress. Reaching MAXLIVES ends regeneration instead. Listeners can be told
	/// twice, once by the setter and once below.
	/// </summary>
	public void CheckRegeneration()
	{
		DateTime now =DateTime.Now;
		TimeSpan ts=now.Subtract(this._regenerationStartTime);
		int newLives=(int)Math.Floor(ts.TotalMinutes/this._regenerationInterval);
		if(newLives>0)
		{
			int total=this._currentLives+newLives;
			if(total>MAXLIVES)
				total=MAXLIVES;

			this.CurrentLives=total;
			
			// Checks the field after the setter has capped and stored the total.
			if(this._currentLives==MAXLIVES)
				this.ClearRegeneration();
			else
			{
				this._isRegenerating=true;
				this.RegenerationStartTime=this._regenerationStartTime.AddMinutes(this._regenerationInterval*newLives);
			}
			
			this.informUI();
		}
	}
	
	public int CurrentLives
	{
		get {return _currentLives;}
		// Saves and notifies only when the value actually changes.
		set { 
			if(_currentLives!=value)
			{
				_currentLives=value;
				PlayerPrefs.SetInt("currentLives",_currentLives);
				informUI();
			}
		}
	}
	
	/// <summary>
	/// Caps at MAXLIVES. A full count stops the regeneration timer.
	/// </summary>
	public void AddLives(int n)
	{
		int sum=this._currentLives+n;
		if(sum>MAXLIVES)
			sum=MAXLIVES;
		this.CurrentLives=sum;
		if(this._currentLives==MAXLIVES)
				this.ClearRegeneration();
	}
	
	/// <summary>
	/// Does nothing at zero lives. The timer starts only if it is not already running, so progress
	/// toward the next life is kept.
	/// </summary>
	public void DecreaseLives()
	{
		if(_currentLives >0)
		{
			this.CurrentLives-=1;
		
			if(!this._isRegenerating)
			{
				this.RegenerationStartTime=DateTime.Now;
				this._isRegenerating=true;
			}
			if(this._currentLives==0)
			{
				// Reaching zero schedules the refill notification.
				ScheduleNotification();	
			}
		}
	}
	
	void ScheduleNotification ()
	{
		CrossPlatformNotification.AndroidSpecificProperties aProp=new CrossPlatformNotification.AndroidSpecificProperties();
		aProp.ContentTitle="Hallo";
		aProp.LargeIcon="notifyim.png";
		CrossPlatformNotification notification=new CrossPlatformNotification();
		notification.AlertBody="Your 5 lives are refilled! Come and rescue more Color Buddies!";
		// Fires after MAXLIVES full intervals (minutes converted to seconds), the time to
		// refill from zero.
		notification.FireDate=DateTime.Now.AddSeconds(_regenerationInterval*60*MAXLIVES);
		notification.RepeatInterval=eNotificationRepeatInterval.NONE;
		notification.SoundName="notifysnd.ogg";
		notification.AndroidProperties=aProp;

		NPBinding.NotificationService.ScheduleLocalNotification(notification);
	}
	
	public DateTime RegenerationStartTime
	{
		get {return _regenerationStartTime;}
		// MinValue is saved as "0", the constructor's mark for no regeneration.
		set{ 
			_regenerationStartTime=value;
			
			if(_regenerationStartTime==DateTime.MinValue)
				PlayerPrefs.SetString("regenerationStartTime","0");
			else
				PlayerPrefs.SetString("regenerationStartTime",_regenerationStartTime.Ticks.ToString());

		}
	}
	
	/// <summary>
	/// Writes the field directly rather than through the setter, but saves the same "0".
	/// </summary>
	public void ClearRegeneration()
	{
		_regenerationStartTime=DateTime.MinValue;
		this._isRegenerating=false;
		PlayerPrefs.SetString("regenerationStartTime","0");
	}
	
	
	public void informUI()
	{
		foreach(iLivesManagerListener l in delegates)
			l.onLivesChanged(_currentLives);
	}
	
	public bool IsRegenerating
	{
		get {return _isRegenerating;}
	}
	
	/// <summary>
	/// Shows the whole minutes and seconds until the next life (119:59 for two hours less a second),
	/// or empty once it is due.
	/// </summary>
	public string timeTillNextLive()
	{
		// When not regenerating, the start is MinValue, so the target lies in the past and the
		// result is empty.
		DateTime regenerationTarget=_regenerationStartTime.AddMinutes(_regenerationInterval);
		TimeSpan ts=regenerationTarget.Subtract(DateTime.Now);
		if(ts.TotalMilliseconds>0)
		{
			return twoDigits((int)ts.TotalMinutes)+":"+twoDigits(ts.Seconds);
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Pads only single-digit values. Example: 7 becomes "07" while 123 stays "123".
	/// </summary>
	string twoDigits(int n)
	{
		string txt=n.ToString();
		if(txt.Length==1)
			txt="0"+txt;
		return txt;
	}
	
	/// <summary>
	/// Expiry is checked lazily: the first read after the end time clears the shield and its saved
	/// value.
	/// </summary>
	public bool isImmune
	{
		get {
			if(_liveShieldUntil==DateTime.MinValue)
				return false;
			if(DateTime.Now<_liveShieldUntil) 
				return true;
			_liveShieldUntil=DateTime.MinValue;
			PlayerPrefs.SetString("immuneUntill","0");
			return false;
		}
	}
	
	public string ImmuneMinutes()
	{
		TimeSpan ts=_liveShieldUntil.Subtract(DateTime.Now);
		if(ts.TotalMilliseconds>0)
		{
			return twoDigits((int)ts.TotalMinutes)+":"+twoDigits(ts.Seconds);
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Immunity also refills lives to MAXLIVES and stops regeneration.
	/// </summary>
	public void MakeImmune(int minutes)
	{
		DateTime futureTime=DateTime.Now.AddMinutes(minutes);
		this._liveShieldUntil=futureTime;
		PlayerPrefs.SetString("immuneUntill",futureTime.Ticks.ToString());
		CurrentLives=MAXLIVES;
		this.ClearRegeneration();
		informUI();
	}
	
	public void AddListener(iLivesManagerListener listener)
	{
		this.delegates.Add(listener);
	}
	
	public void RemoveListener(iLivesManagerListener listener)
	{
		this.delegates.Remove(listener);
	}
}
