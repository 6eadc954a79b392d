/*
 * Loads a JSON string table from Resources/texts/<language> on Awake and serves entries through
 * the static GetString. A saved "language" preference wins. Otherwise German and Japanese systems
 * get their own table and every other system gets english. SetSelectedLanguage stores or deletes
 * the preference, reloads the table and notifies the registered listeners.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalizationManager : MonoBehaviour {

	private JSONObject strings;
	private static LocalizationManager manager;
	
	
	private List<ILocalizationChangeListener> listeners;

	public void AddListener(ILocalizationChangeListener l)
	{
		listeners.Add(l);
	}
	
	public void RemoveListener(ILocalizationChangeListener l)
	{
		listeners.Remove(l);
	}
	
	public static LocalizationManager Manager {
		get {
			return manager;
		}
	}

	/// <summary>
	/// Needs Awake to have run so manager is set. A missing key is logged and returns an empty
	/// string.
	/// </summary>
	public static string GetString(string key)
	{
		if(manager.strings.HasField(key))
		{
			return manager.strings.GetField(key).str;
		}
		else
		{
			Debug.Log("Missing field "+key);
			return string.Empty;
		}
	}

	void Awake()
	{
		// The table loads before manager is published. The listener list is created after, so
		// AddListener before Awake would fail.
		this.SelectLanguage();
		manager=this;
		listeners=new List<ILocalizationChangeListener>();
	}
	
	void SelectLanguage(){
		
		string prefix="english";
		
		if(PlayerPrefs.GetString("language",string.Empty) != string.Empty)
		{
			prefix=PlayerPrefs.GetString("language");
		}
		else
		{
			switch(Application.systemLanguage)
			{
			case SystemLanguage.German:
				prefix="german";
				break;
			case SystemLanguage.Japanese:
				prefix="japanese";
				break;
			}
		}
		TextAsset langasset=Resources.Load<TextAsset>("texts/"+prefix);
		strings=JSONObject.Create(langasset.text);

	}
	
		
	/// <summary>
	/// Chooses the sprite from the system language, not from the saved preference.
	/// </summary>
	public Sprite Flag {
		get {
			string filename=string.Empty;
			switch(Application.systemLanguage)
			{
			case SystemLanguage.German:
				filename="DE-flag";
				break;
			case SystemLanguage.Japanese:
				filename="JP-flag";
				break;
			}
			if(filename==null)
				return null;
			else
				return Resources.Load<Sprite>(filename);
		}
	}
	
	public bool ShoudShowSelectionPopup()
	{
		return Application.systemLanguage==SystemLanguage.German || Application.systemLanguage==SystemLanguage.Japanese;
	}
	
	/// <summary>
	/// 1 means english is stored explicitly. 0 means no preference, so the system language decides.
	/// </summary>
	public int GetSelectedLanguageIndex()
	{
		
		string language=PlayerPrefs.GetString("language",string.Empty) ;
		if(language=="english")
		{
			return 1;
		}
		return 0;
	}
	
	
	/// <summary>
	/// Any index other than 1 deletes the preference, so SelectLanguage falls back to the system
	/// language.
	/// </summary>
	public void SetSelectedLanguage(int index)
	{
		if(index==1)
		{
			PlayerPrefs.SetString("language","english");
		}
		else
		{
			PlayerPrefs.DeleteKey("language");
		}
		SelectLanguage();
		
		foreach(ILocalizationChangeListener l in this.listeners)
			l.onLocalizationChanged();
	}
		
	
	public interface ILocalizationChangeListener
	{
		void onLocalizationChanged();
	}
}
