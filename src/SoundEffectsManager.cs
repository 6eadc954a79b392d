using UnityEngine;

/// <summary>
/// Scene-persistent effects player. Instance stays null until Awake has run on a scene object.
/// </summary>
public class SoundEffectsManager : MonoBehaviour 
{
	private static SoundEffectsManager m_instance;

    public SoundEffectsManager() : base()
    {
        
    }


	/* 
	=====================
	SoundEffectsManager.Instance
	---------------------
	- the singleton accessor property
	=====================
	*/
	public static SoundEffectsManager Instance
	{
		get
		{
			return m_instance;
		}
	}
	
	/* 
	=====================
	SoundEffectsManager.Music
	---------------------
	- the accessor property for retrieving the audiosource component for effects
	=====================
	*/
	public AudioSource Music
	{
		get { return GetComponent<AudioSource>(); }
	}

	/* 
	=====================
	SoundEffectsManager::Awake()
	---------------------
	- Unity has just created the SoundEffectsManager object and it should set itself up

	=====================
	*/
	void Awake()
	{
		// this object will be destroyed on level transitions, but you will likely
		// want to keep all your game objects running for the lifetime of the
		// game, so we set it not to be destroyed
		m_instance = this;
		// Volume is set here as well as in PlayEffect, so it matches the saved value from the
		// start.
		DontDestroyOnLoad(gameObject);
                
        Volume = PlayerPrefs.GetFloat("effectsVol", 0.5f);
    }
        
    void Start()
    {
        Music.loop = false;
    }

    public float Volume
    {
        get { return Music.volume; }
        set { Music.volume = value; }
    }

	/* 
	=====================
	SoundEffectsManager.PlayEffect()
	---------------------
	- the interface for playing a sound effect
	
	<AudioClip> clip
	- a reference to  the audio clip you want to play
	=====================
	*/
	public void PlayEffect(AudioClip clip)
	{
        // The saved volume is re-read on every play, so changes from settings apply without a
        // reference to this object.
        Volume = PlayerPrefs.GetFloat("effectsVol", 0.5f);
        Music.PlayOneShot(clip);
    }
}
