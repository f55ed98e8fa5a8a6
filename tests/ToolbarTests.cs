/*
 * Drives the toolbar and the UI around it through Run commands, then checks the state each button
 * leaves behind. The checks read scene objects' active flags, Screen and Application properties,
 * the selected locale, the log text and UI Toolkit elements found by name. No test here opens a
 * city. Run takes several commands and performs them in order, which the help and quit tests rely
 * on.
 */
using System.Linq;
using Game.UI;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UIElements;
using VirtualGreenPlanner.UI;
using Xunit;

public class ToolbarTests : HostTest
{
    /// <summary>
    /// Quit popups are added as direct children of this root, which is where the quit test counts
    /// them.
    /// </summary>
    private static VisualElement Toolbar => Find("UIControllerMain").GetComponent<UIDocument>().rootVisualElement;

    [Fact]
    public void HelpButtonAndF1ToggleTheHelpAndItsCloseButtonClosesItEachTime()
    {
        GameObject help = Find("HelpMenu");

        Run("click HelpButton");
        Assert.True(help.activeSelf);
        Run("click HelpButton");
        Assert.False(help.activeSelf);

        Run("key F1");
        Assert.True(help.activeSelf);
        Run("key F1");
        Assert.False(help.activeSelf);

        // CloseButton must close the help whether it was opened by the button or by F1.
        Run("click HelpButton", "click CloseButton");
        Assert.False(help.activeSelf);
        Run("key F1", "click CloseButton");
        Assert.False(help.activeSelf);
    }

    [Fact]
    public void SettingsButtonOpensTheSettingsMenuAndDoesNotCloseIt()
    {
        Run("click SettingsButton");
        Assert.True(Find("SettingsMenu").activeSelf);

        // A second click keeps the menu open, so this button only opens it, unlike HelpButton,
        // which toggles.
        Run("click SettingsButton");
        Assert.True(Find("SettingsMenu").activeSelf);
    }

    [Fact]
    public void FullscreenButtonTogglesFullScreen()
    {
        Run("click FullscreenButton");
        // The first click must turn fullscreen on, and the second must turn it off again.
        Assert.True(Screen.fullScreen);

        Run("click FullscreenButton");
        Assert.False(Screen.fullScreen);
    }

    [Fact]
    public void QuitAsksEachTimeCancelRemovesOnePopupAndConfirmQuits()
    {
        // Two clicks stack two separate popups, so each click asks again.
        Run("click QuitButton", "click QuitButton");
        QuitPopupWindow first = Toolbar.Q<QuitPopupWindow>();
        Assert.Equal(2, Toolbar.Children().Count(e => e is QuitPopupWindow));

        Run("click QuitCancelButton");
        // Q returns the first popup found, so the one left after a single cancel must be a
        // different instance.
        Assert.NotSame(first, Assert.Single(Toolbar.Children(), e => e is QuitPopupWindow));
        Run("click QuitCancelButton");
        Assert.Null(Toolbar.Q<QuitPopupWindow>());
        // Cancelling every popup must never request a quit.
        Assert.False(Application.quitRequested);

        Run("click QuitButton", "click QuitConfirmButton");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void UserAccountButtonLogsItsPress()
    {
        Run("click UserAccountButton");

        // log holds the host's log text; the press is only visible there.
        Assert.Contains("UserAccountButtonPressed", log.ToString());
    }

    [Fact]
    public void VersionLabelShowsTheApplicationVersion()
    {
        Assert.Equal("v. " + Application.version, Element<Label>("ApplicationVersion").text);
    }

    [Fact]
    public void HoveringAToolbarButtonShowsItsTooltipAndLeavingHidesIt()
    {
        Tooltip tooltip = Element<Tooltip>("tooltip");
        Assert.False(tooltip.visible);

        Run("hover QuitButton");
        Assert.True(tooltip.visible);
        // The tooltip shows the hovered button's own tooltip string.
        Assert.Equal(Element<Button>("QuitButton").tooltip, tooltip.text);

        // Moving straight from one button to another must swap the text to the new button's
        // tooltip.
        Run("leave QuitButton", "hover HelpButton");
        Assert.Equal(Element<Button>("HelpButton").tooltip, tooltip.text);

        Run("leave HelpButton");
        Assert.False(tooltip.visible);
    }

    [Fact]
    public void EachLocaleButtonSelectsItsLocale()
    {
        Run("click LocaleFinnishButton");
        Assert.Equal("Finnish", LocalizationSettings.SelectedLocale.LocaleName);

        Run("click LocaleEstonianButton");
        Assert.Equal("Estonian", LocalizationSettings.SelectedLocale.LocaleName);

        Run("click LocaleEnglishButton");
        Assert.Equal("English", LocalizationSettings.SelectedLocale.LocaleName);
    }

    [Fact]
    public void ThePopupMessageIsShownAtStartAndItsButtonHidesIt()
    {
        PopupMessage popup = Element<PopupMessage>("popup-message");
        Assert.True(popup.visible);
        // The popup's title, message and button texts are checked verbatim as shown at start.
        Assert.Equal("Lable", Element<Label>("popup-message-title").text);
        Assert.Equal("message", Element<Label>("popup-message-text").text);
        Assert.Equal("Close", Element<Button>("popup-message-button").text);

        Run("click popup-message-button");
        Assert.False(popup.visible);
    }
}
