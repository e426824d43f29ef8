/*
 * Drives the 4_HotSpot scene through the host's command lines and checks what MenuHotSpot shows
 * and plays: the sphere's material and the one active environment, the media button's lock and
 * icon, the narration clip and whether it plays, the camera fade, and the return to 2_Menu with
 * the spinner drawn. Each test stores its starting hotspot, purchase and audio values in
 * PlayerPrefs before it opens the scene, since the scene's first frames run during that Do.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HotSpotTests : TourTest
{
    /// <summary>
    /// Writes narration files 1 to 13, each holding "EN n", so a clip exists for each of the 13
    /// hotspots.
    /// </summary>
    static MenuHotSpot Open(int hotSpot, int purchase, int audio)
    {
        PlayerPrefs.SetInt("HotSpot", hotSpot);
        PlayerPrefs.SetInt("isPurchase", purchase);
        PlayerPrefs.SetInt("Audio", audio);
        PlayerPrefs.SetString("Language", "EN");
        Directory.CreateDirectory(Path.GetDirectoryName(Narration("EN", 1)));
        for (int i = 1; i <= 13; i++) File.WriteAllText(Narration("EN", i), "EN " + i);
        Do("scene 4_HotSpot");
        return Find<MenuHotSpot>();
    }

    static AudioSource Audio(MenuHotSpot hotSpot) => hotSpot.audioObj.GetComponent<AudioSource>();

    static void AssertShows(MenuHotSpot hotSpot, string material, int environment)
    {
        Assert.Equal(material, hotSpot.sphereRender.GetComponent<MeshRenderer>().material.name);
        // Exactly one environment may be active: for 5, only environments[4] is, so the filtered
        // numbers equal {5}.
        Assert.Equal(new[] { environment }, Enumerable.Range(1, 13).Where(i => hotSpot.environments[i - 1].activeSelf));
    }

    static void AssertPlays(MenuHotSpot hotSpot, int n)
    {
        Assert.True(Audio(hotSpot).isPlaying);
        Assert.EndsWith("EN/" + n + ".ogg", Audio(hotSpot).clip.name);
    }

    [Fact]
    public void Start_shows_the_stored_hotspot_and_plays_its_narration()
    {
        var hotSpot = Open(3, 1, 1);
        AssertShows(hotSpot, "new360/3", 3);
        Assert.True(hotSpot.mediaButton.GetComponent<Button>().interactable);
        Assert.False(Child(hotSpot.mediaButton, 2).activeSelf);
        AssertPlays(hotSpot, 3);
    }

    [Fact]
    public void Start_unpurchased_shows_the_low_texture_and_locks_the_narration()
    {
        // With purchase 0 and audio 0, the test expects the low texture, a locked,
        // non-interactable media button and no narration.
        var hotSpot = Open(3, 0, 0);
        AssertShows(hotSpot, "new360/3_low", 3);
        Assert.False(hotSpot.mediaButton.GetComponent<Button>().interactable);
        Assert.True(Child(hotSpot.mediaButton, 2).activeSelf);
        Assert.False(Audio(hotSpot).isPlaying);
    }

    [Fact]
    public void CloseUpPC_shows_the_new_viewpoint_with_a_fade_and_its_narration()
    {
        var hotSpot = Open(13, 1, 1);
        // With fadeTime 0.5 and 600 ms slept, alpha is 1 - 0.6 / 0.5 = -0.2 on the next frame, so
        // nothing is drawn; any Fade drawn after closeUpPC must then come from a new fade.
        hotSpot.mainCamera.GetComponent<FadeCamera>().fadeTime = 0.5f;
        Thread.Sleep(600);
        PlayerLoop.Frame();
        Assert.Empty(GUI.drawn);
        Do("closeUpPC 5");
        AssertShows(hotSpot, "new360/5", 5);
        Assert.Contains(GUI.drawn, t => t.name == "Fade");
        AssertPlays(hotSpot, 5);
    }

    [Fact]
    public void BackToMap_goes_from_12_to_11_and_from_others_to_the_map_after_half_a_second()
    {
        var hotSpot = Open(12, 1, 1);
        Do("backToMap");
        AssertShows(hotSpot, "new360/11", 11);
        AssertPlays(hotSpot, 11);
        // The clock spans the whole Do, which runs frames until the half-second wait is over and
        // the scene has changed.
        var clock = Stopwatch.StartNew();
        Do("backToMap");
        Assert.True(clock.Elapsed.TotalSeconds >= 0.5);
        Assert.True(Drawn("Spinner"));
        Assert.Equal("2_Menu", PlayerLoop.scene);
    }

    [Fact]
    public void Home_stops_the_narration_and_opens_the_map()
    {
        var hotSpot = Open(3, 1, 1);
        Do("Home");
        Assert.False(Audio(hotSpot).isPlaying);
        Assert.True(Drawn("Spinner"));
        Assert.Equal("2_Menu", PlayerLoop.scene);
    }

    [Fact]
    public void PausePlayAudio_pauses_and_plays_with_the_matching_icon()
    {
        var hotSpot = Open(3, 1, 1);
        var icon = Child(hotSpot.mediaButton, 1).GetComponent<Image>();
        Do("pausePlayAudio");
        Assert.False(Audio(hotSpot).isPlaying);
        Assert.Equal("MediaPlay", icon.sprite.name);
        Do("pausePlayAudio");
        Assert.True(Audio(hotSpot).isPlaying);
        Assert.Equal("MediaPause", icon.sprite.name);
    }

    [Fact]
    public void StopAudio_stops_the_narration()
    {
        var hotSpot = Open(3, 1, 1);
        Do("stopAudio");
        Assert.False(Audio(hotSpot).isPlaying);
    }
}
