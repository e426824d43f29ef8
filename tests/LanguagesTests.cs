/*
 * Tests for the language menu. Each test loads a scene through the host and runs menu commands. It
 * then checks three things: the PlayerPrefs keys, the narration files saved under StreamingAssets,
 * and the scene the player loop ends on. The purchase and audio flags decide whether narration is
 * downloaded and which scene comes next.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LanguagesTests : TourTest
{
    /// <summary>
    /// Loads the named scene, then returns the first MenuLanguages found, inactive ones included,
    /// so the test can read its dialogs and labels after driving it.
    /// </summary>
    static MenuLanguages Open(string scene)
    {
        Do("scene " + scene);
        return Find<MenuLanguages>();
    }

    /// <summary>
    /// Counts all files in the folder that holds narration 1, that is
    /// StreamingAssets/&lt;language&gt;. Directory.GetFiles throws if that folder was never
    /// created.
    /// </summary>
    static int Saved(string language) => Directory.GetFiles(Path.GetDirectoryName(Narration(language, 1))).Length;

    [Fact]
    public void SetLanguage_stores_it_and_shows_the_texts_in_it()
    {
        var menu = Open("Languages");
        Do("setLanguage EL");
        // Setting a language writes it under both Language and localization.
        Assert.Equal("EL", PlayerPrefs.GetString("Language"));
        Assert.Equal("EL", PlayerPrefs.GetString("localization"));
        Assert.Equal("Φόρτωση...", Text(menu.downloadingDialog, 4));
        Assert.Equal("0%", menu.progressLabel.GetComponent<Text>().text);
        Assert.True(menu.continueButton.interactable);
    }

    [Fact]
    public void CheckLanguage_downloads_the_missing_narration_then_opens_the_intro_hotspot_or_the_map()
    {
        PlayerPrefs.SetInt("isPurchase", 1);
        PlayerPrefs.SetInt("Audio", 1);
        Directory.CreateDirectory(Path.GetDirectoryName(Narration("EN", 4)));
        // This file is already on disk, with text the server never sends. If it still reads "kept"
        // afterwards, present files were skipped, not fetched again.
        File.WriteAllText(Narration("EN", 4), "kept");
        var menu = Open("Languages");
        Do("setLanguage EN", "checkLanguage");
        // 13 files are saved: the kept file 4 plus the 12 fetched. File 13 holds the "EN 13" text
        // written by Served.
        Assert.Equal(13, Saved("EN"));
        Assert.Equal("kept", File.ReadAllText(Narration("EN", 4)));
        Assert.Equal("EN 13", File.ReadAllText(Narration("EN", 13)));
        Assert.Equal("100%", menu.progressLabel.GetComponent<Text>().text);
        Assert.True(Drawn("Spinner"));
        Assert.Equal("4_HotSpot", PlayerLoop.scene);
        Assert.Equal(1, PlayerPrefs.GetInt("HotSpot"));

        // The narration is now saved but there is no purchase, so the same check ends on 2_Menu
        // instead of the hotspot.
        PlayerPrefs.SetInt("isPurchase", 0);
        Open("Languages");
        Do("checkLanguage");
        Assert.Equal("2_Menu", PlayerLoop.scene);
    }

    [Fact]
    public void CheckLanguage_with_audio_locked_moves_on_with_no_download()
    {
        // Neither Audio nor isPurchase is set. The check goes straight to the map without ever
        // creating StreamingAssets.
        Open("Languages");
        Do("setLanguage EN", "checkLanguage");
        Assert.Equal("2_Menu", PlayerLoop.scene);
        Assert.False(Directory.Exists(Application.streamingAssetsPath));
    }

    [Fact]
    public void CheckLanguage_shows_ErrorNetwork_for_a_file_missing_on_the_server_and_keeps_the_saved_ones()
    {
        PlayerPrefs.SetInt("Audio", 1);
        var menu = Open("Languages");
        // The server holds only EL 1 to 5, so a later request fails. The error dialog replaces the
        // download dialog, the five saved files remain and the scene stays put.
        Do("setLanguage EL", "checkLanguage");
        Assert.True(menu.dialogError.activeSelf);
        Assert.False(menu.downloadingDialog.activeSelf);
        Assert.Equal("Δεν υπάρχει σύνδεση. Ελέγξτε το δίκτυο και δοκιμάστε ξανά.", Text(menu.dialogError, 3));
        Assert.Equal(5, Saved("EL"));
        Assert.Equal("Languages", PlayerLoop.scene);
    }

    [Fact]
    public void ContinueLimited_shows_the_spinner_and_opens_the_map()
    {
        Open("Languages");
        Do("continueLimited");
        Assert.True(Drawn("Spinner"));
        Assert.Equal("2_Menu", PlayerLoop.scene);
    }

    [Fact]
    public void CheckLanguagesMap_downloads_the_missing_narration_on_the_map()
    {
        PlayerPrefs.SetInt("Audio", 1);
        PlayerPrefs.SetString("localization", "EN");
        Open("2_Menu");
        Do("checkLanguagesMap");
        Assert.Equal(13, Saved("EN"));
        Assert.Equal("2_Menu", PlayerLoop.scene);

        var menu = Find<MenuLanguages>();
        // After this chain, Find returns a MenuLanguages other than the one found on the map.
        Do("checkLanguagesMap", "checkLanguage");
        Assert.NotSame(menu, Find<MenuLanguages>());
    }

    [Fact]
    public void ExitApp_quits()
    {
        Open("Languages");
        Do("ExitApp");
        // Quitting is recorded as a "quit" line on the captured console.
        Assert.Contains("quit", Lines());
    }
}
