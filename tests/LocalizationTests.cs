/*
 * Checks that the language chosen from the system or the saved preference reaches GetString and
 * the labels, that a label updates as soon as the choice changes, and that the flag and the
 * selection popup follow the system language. As the assertions show, index 0 follows the system
 * language, falling back to English for French, and index 1 is English.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests : GameTest
{
	[Fact]
	public void TheChosenLanguageReachesTheMenuLabels()
	{
		Application.systemLanguage = SystemLanguage.German;
		MainMenuScene.BuildManagers();
		GameObject go = new GameObject("LoginCoins");
		Text label = go.AddComponent<Text>();
		go.AddComponent<menuCoinsLabel>();
		EngineLoop.Frame();
		Assert.Equal("Melde dich an und erhalte 100 Münzen!", label.text);
		LocalizationManager.Manager.SetSelectedLanguage(1);
		Assert.Equal("Log in and get 100 coins!", label.text);
		Assert.Equal(1, LocalizationManager.Manager.GetSelectedLanguageIndex());
		LocalizationManager.Manager.SetSelectedLanguage(0);
		Assert.Equal("Melde dich an und erhalte 100 Münzen!", label.text);
		// After going back to index 0, no language preference is left saved.
		Assert.False(PlayerPrefs.HasKey("language"));
	}

	[Fact]
	public void TheSavedChoiceComesFirstAndTheFlagFollowsTheSystem()
	{
		Application.systemLanguage = SystemLanguage.Japanese;
		PlayerPrefs.SetString("language", "english");
		MainMenuScene.BuildManagers();
		LocalizationManager m = LocalizationManager.Manager;
		Assert.Equal("Play", LocalizationManager.GetString("play"));
		// The saved english wins over the Japanese system for the text, yet the flag still follows
		// the system.
		Assert.Equal("JP-flag", m.Flag.name);
		Assert.True(m.ShoudShowSelectionPopup());
		// A missing key gives an empty string.
		Assert.Equal(string.Empty, LocalizationManager.GetString("nosuchkey"));

		m.SetSelectedLanguage(0);
		Assert.Equal("プレイ", LocalizationManager.GetString("play"));
		Application.systemLanguage = SystemLanguage.French;
		m.SetSelectedLanguage(0);
		// For French, index 0 falls back to English text, with no flag and no popup.
		Assert.Equal("Play", LocalizationManager.GetString("play"));
		Assert.Null(m.Flag);
		Assert.False(m.ShoudShowSelectionPopup());
	}
}
