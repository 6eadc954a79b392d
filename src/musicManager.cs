using UnityEngine;
using DG.Tweening;

/// <summary>
/// Music manager.
/// </summary>
public class MusicManager : MonoBehaviour {
	private string currentmusic;
	
	AudioSource mainSource;
	AudioSource tempSource;
	
	static MusicManager m_instance;
	
	public MusicManager ()
	{
		
	}
	
	public static MusicManager Instance
	{
		get { return m_instance;}
	}
	
	/// <summary>
	/// Does nothing for the track already playing. If a track is playing, it fades out over 3
	/// seconds while the new one fades in; otherwise the new one starts at once at full volume.
	/// </summary>
	public void SetMusic(string fnm)
	{
		if(currentmusic!=fnm)
		{
			// A track still fading in from an earlier call is dropped, and its fade with it.
			if(tempSource!=null)
				Destroy(tempSource);
			tempSource=this.gameObject.AddComponent<AudioSource>();
			// 0.5 is the default volume whenever "musicVol" has not been saved.
			tempSource.volume=PlayerPrefs.GetFloat("musicVol",0.5f);
			currentmusic=fnm;
			AudioClip clip=Resources.Load<AudioClip>("sounds/"+fnm);
			tempSource.clip=clip;
			tempSource.loop=true;
			if(mainSource!=null && mainSource.isPlaying)
			{
				mainSource.DOFade(0.0f,3.0f);
				tempSource.volume=0.0f;
				tempSource.Play();
				tempSource.DOFade(PlayerPrefs.GetFloat("musicVol",0.5f),3.0f).OnComplete(()=>
				 {
					OnCrossfaded();
				 });
			}
			else
			{
				if(mainSource!=null)
					Destroy(mainSource);
				mainSource=tempSource;
				mainSource.Play();
				tempSource=null;
			}
		}
	}
	
	/// <summary>
	/// Removes the faded-out source and promotes the new one. A second SetMusic before this runs
	/// drops tempSource, whose fade then never completes.
	/// </summary>
	public void OnCrossfaded()
	{
		mainSource.Stop();
		Destroy(mainSource);
		mainSource=tempSource;
		tempSource=null;
	}
	
	/// <summary>
	/// The instance is set in Awake, so Instance is null until this object has woken.
	/// </summary>
	void Awake()
	{
		m_instance=this;
		currentmusic=string.Empty;
	}
	
	public AudioSource Music
	{
		get { return mainSource;}
	}
	
	public float Volume
	{
		get{return Music.volume;}
		set{ Music.volume=value;	}
	}
	
	// Use this for initialization
	void Start () {
		this.SetMusic("ColorBuddies/ColorBuddiesTheme");
	}
	
	public void Stop()
	{
		mainSource.DOFade(0.0f,3.0f).OnComplete(()=>mainSource.Stop());
	}
	
	public void StopImmediatelly()
	{
		mainSource.Stop();
	}
	
	public void StartImediatelly()
	{
		mainSource.volume=PlayerPrefs.GetFloat("musicVol",0.5f);
		mainSource.Play();
	}
	
	public void Restart()
	{
		if(!mainSource.isPlaying)
		{
			mainSource.volume=0.0f;
			mainSource.Play();
			mainSource.DOFade(PlayerPrefs.GetFloat("musicVol",0.5f),3.0f);
		}
	}
	
	/// <summary>
	/// Replaces the looping main clip, so the theme does not come back until SetMusic loads another
	/// track.
	/// </summary>
	public void PlayLevelOver()
	{
		mainSource.volume=PlayerPrefs.GetFloat("musicVol",0.5f);
		AudioClip clip=Resources.Load<AudioClip>("sounds/levelFailedJingle");
		mainSource.clip=clip;
		mainSource.Play();
	}
	
	/// <summary>
	/// Only swaps the clip; the caller has to start playback.
	/// </summary>
	public void SetMusicImediatelly(string m)
	{
		AudioClip clip=Resources.Load<AudioClip>("sounds/"+m);
		mainSource.clip=clip;
	}
}
