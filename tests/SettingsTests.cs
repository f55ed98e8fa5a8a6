/*
 * Checks the settings menu against the stored preferences. It covers first-run seeding from
 * ApplicationSettings, loading stored values into the controls, OK storing and broadcasting them,
 * Reset filling the controls with the defaults, and Cancel or Escape undoing the quality level,
 * which applies at once. Stored holds the preferences as written, with 1 and 0 for flags and
 * floats for the rest. Values holds the same settings as the controls show them, with true and
 * false for toggles and without the quality level, which has its own dropdown.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using VirtualGreenPlanner;
using VirtualGreenPlanner.UI;
using Xunit;

public class SettingsTests : HostTest
{
    /// <summary>
    /// Non-default values: as stored preferences, and in the order of Controls.
    /// </summary>
    private static readonly Dictionary<string, object> Stored = new Dictionary<string, object>
    {
        ["TutorialMode"] = 0, ["MousePanSpeed"] = 2f, ["KeyboardPanSpeed"] = 3f, ["MouseRotateSpeed"] = 4f, ["InvertMouseRotate"] = 1,
        ["KeyboardRotateSpeed"] = 5f, ["MouseZoomSpeed"] = 6f, ["KeyboardZoomSpeed"] = 7f, ["VisualQuality"] = 0, ["SoundVolume"] = 0.25f,
    };
    private static readonly object[] Values = { false, 2f, 3f, 4f, true, 5f, 6f, 7f, 0.25f };
    private static readonly string[] Controls =
    {
        "TutorialModeToggle", "MousePanSpeedSlider", "KeyboardPanSpeedSlider", "MouseRotateSpeedSlider", "InvertMouseRotateToggle",
        "KeyboardRotateSpeedSlider", "MouseZoomSpeedSlider", "KeyboardZoomSpeedSlider", "SoundVolumeSlider",
    };

    private static GameObject Menu => Find("SettingsMenu");

    private static Dictionary<string, object> Prefs()
    {
        return PlayerPrefs.All.ToDictionary(p => p.Key, p => p.Value);
    }

    /// <summary>
    /// Ints go through SetInt and every other value is unboxed as a float, so each non-int entry in
    /// Stored must be a float literal.
    /// </summary>
    private static void Store()
    {
        foreach (KeyValuePair<string, object> pref in Stored)
        {
            if (pref.Value is int i)
            {
                PlayerPrefs.SetInt(pref.Key, i);
            }
            else
            {
                PlayerPrefs.SetFloat(pref.Key, (float)pref.Value);
            }
        }
    }

    private static object[] ControlValues()
    {
        // A toggle yields its bool and any other control is read as a Slider's float, boxed so it
        // can be compared with Values.
        return Controls.Select(n => Element<VisualElement>(n) is Toggle t ? (object)t.value : Element<Slider>(n).value).ToArray();
    }

    [Fact]
    public void FirstRunSeedsThePrefsFromApplicationSettingsAndALaterStartKeepsStoredValues()
    {
        ApplicationSettings d = Menu.GetComponent<UIControllerSettingsMenu>().applicationSettings;
        // Flags are seeded as 1 or 0, and VisualQuality comes from the quality level in use rather
        // than from ApplicationSettings.
        Assert.Equal(new Dictionary<string, object>
        {
            ["TutorialMode"] = d.TutorialMode ? 1 : 0, ["MousePanSpeed"] = d.MousePanSpeed, ["KeyboardPanSpeed"] = d.KeyboardPanSpeed,
            ["MouseRotateSpeed"] = d.MouseRotateSpeed, ["InvertMouseRotate"] = d.InvertMouseRotate ? 1 : 0,
            ["KeyboardRotateSpeed"] = d.KeyboardRotateSpeed, ["MouseZoomSpeed"] = d.MouseZoomSpeed, ["KeyboardZoomSpeed"] = d.KeyboardZoomSpeed,
            ["VisualQuality"] = QualitySettings.GetQualityLevel(), ["SoundVolume"] = d.SoundVolume,
        }, Prefs());

        Store();
        PlayerPrefs.Save();
        // Restarting with the same tool and preferences file must not seed the defaults over the
        // saved values.
        Scenes.Setup(Scenes.tool, prefsPath);
        SceneManager.LoadScene("Main");
        Engine.Frames(2);

        Assert.Equal(Stored, Prefs());
    }

    [Fact]
    public void OpeningTheMenuLoadsTheStoredValuesIntoItsControls()
    {
        Store();

        Run("click SettingsButton");

        Assert.Equal(Values, ControlValues());
        // The stored level 0 shows as Low and is in effect once the menu is open.
        Assert.Equal("Low", Element<DropdownField>("VisualQualityDropdown").value);
        Assert.Equal(0, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void OkStoresTheValuesBroadcastsThemInParameterOrderAndCloses()
    {
        object[] applied = null;
        // HostTest clears the static events before each test, so only this listener records the
        // broadcast.
        UIControllerSettingsMenu.applySettings += (a, b, c, d, e, f, g) => applied = new object[] { a, b, c, d, e, f, g };
        Run("click SettingsButton", "set TutorialModeToggle false", "set MousePanSpeedSlider 2", "set KeyboardPanSpeedSlider 3",
            "set MouseRotateSpeedSlider 4", "set InvertMouseRotateToggle true", "set KeyboardRotateSpeedSlider 5", "set MouseZoomSpeedSlider 6",
            "set KeyboardZoomSpeedSlider 7", "set SoundVolumeSlider 0.25", "set VisualQualityDropdown Low");

        Run("click SettingsOkButton");

        // Seven values arrive: mouse pan, mouse rotate, invert, keyboard rotate, mouse zoom,
        // keyboard zoom and volume. Tutorial mode and the keyboard pan speed of 3 are stored but
        // not broadcast.
        Assert.Equal(new object[] { 2f, 4f, true, 5f, 6f, 7f, 0.25f }, applied);
        Assert.Equal(Stored, Prefs());
        PlayerPrefs.path = prefsPath; // reads the file again
        Assert.Equal(Stored, Prefs());
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.False(Menu.activeSelf);
    }

    [Fact]
    public void ResetMovesTheControlsToTheDefaultsWithoutStoringOrClosing()
    {
        bool applied = false;
        UIControllerSettingsMenu.applySettings += (a, b, c, d, e, f, g) => applied = true;
        Dictionary<string, object> seeded = Prefs();
        Run("click SettingsButton", "set VisualQualityDropdown Medium");
        // The defaults are changed after the menu has opened, so Reset must read them when it is
        // clicked.
        ApplicationSettings defaults = Menu.GetComponent<UIControllerSettingsMenu>().applicationSettings;
        defaults.TutorialMode = false;
        defaults.MousePanSpeed = 2;
        defaults.KeyboardPanSpeed = 3;
        defaults.MouseRotateSpeed = 4;
        defaults.InvertMouseRotate = true;
        defaults.KeyboardRotateSpeed = 5;
        defaults.MouseZoomSpeed = 6;
        defaults.KeyboardZoomSpeed = 7;
        defaults.SoundVolume = 0.25f;

        Run("click SettingsResetButton");

        Assert.Equal(Values, ControlValues());
        // Reset leaves the quality dropdown where it was.
        Assert.Equal("Medium", Element<DropdownField>("VisualQualityDropdown").value);
        // Nothing is stored: the preferences still match the first-run seed.
        Assert.Equal(seeded, Prefs());
        Assert.False(applied);
        Assert.True(Menu.activeSelf);
    }

    [Fact]
    public void QualityAppliesAtOnceCancelAndEscapeRestoreItCloseAndResume()
    {
        List<bool> pauses = new List<bool>();
        UIControllerSettingsMenu.pauseApplication += paused => pauses.Add(paused);

        Run("click SettingsButton");
        // Opening the menu pauses the application.
        Assert.Equal(new[] { true }, pauses);
        Run("set VisualQualityDropdown Low");
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Run("set MousePanSpeedSlider 9", "click SettingsCancelButton");
        // Cancel restores level 2, the one in use when the menu opened, and drops the pan speed of
        // 9.
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.False(Menu.activeSelf);
        Assert.Equal(new[] { true, false }, pauses);

        QualitySettings.SetQualityLevel(1);
        Run("click SettingsButton");
        // The 9 set before Cancel was not kept.
        Assert.Equal(1f, Element<Slider>("MousePanSpeedSlider").value);
        Run("set VisualQualityDropdown High", "key Escape");
        // Escape works like Cancel, restoring level 1, which was set before this opening.
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.False(Menu.activeSelf);

        Run("key Escape");
        // Escape with the menu already closed neither opens it nor sends another pause.
        Assert.Equal(new[] { true, false, true, false }, pauses);
    }
}
