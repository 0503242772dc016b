/*
 * Drives the main menu through the player's printed screens. It checks that only the activation
 * panel shows until the saved device id is this machine's, and that the language and the selected
 * user are restored from PlayerPrefs and take effect at once. It also checks the user folder
 * chosen through console input and which scene each menu button opens. Most tests call Activate or
 * StartWithUsers before Player.Start, so they begin past the licence.
 */
using System;
using System.IO;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class MainTests : PlayerTest
{
    [Fact]
    public void StartShowsOnlyTheActivationPanelUntilThisDeviceIsActivated()
    {
        // A device id saved for some other machine counts as not activated.
        ES3.Save("device_id", "another-device");
        var screen = Player.Start();
        Assert.Contains("panels: ActivationPanel\n", screen);
        Assert.DoesNotContain("Dropdown", screen);

        // StartWithUsers saves this machine's licence, so the same player now opens past the
        // activation panel.
        StartWithUsers("Ann", "Bob");
        PlayerPrefs.SetString("language", "Simplified Chinese");
        PlayerPrefs.SetString("selectedUser", "Bob");
        screen = Player.Start();
        Assert.Contains("panels: \n", screen);
        // This is the test folder that StartWithUsers saved as userProfileDir.
        Assert.Contains("UserProfileDir: " + Dir, screen);
        Assert.Contains("UsersDropdown: Bob (", screen);
        Assert.Contains("LanguageDropdown: 简体", screen);
        Assert.Contains("Main.Read: 阅读", screen);
    }

    [Fact]
    public void EscapeClosesTheSettingsPanel()
    {
        Activate();
        Player.Start();
        Assert.Contains("panels: SettingsPanel", Do("press Settings"));
        Assert.Contains("panels: \n", Do("escape"));
    }

    [Fact]
    public void ChosenUserFolderIsRememberedAndItsUsersListed()
    {
        StartWithUsers("Ann");
        var other = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(other, "Eye Cue Users")).FullName, "Cy.res"), "{}");
        // The folder choice is read from standard input, so the new folder's path is fed in as one
        // line before the press.
        Console.SetIn(new StringReader(other + "\n"));
        var screen = Do("press SelectUserProfileDir");
        Assert.Contains("UserProfileDir: " + other, screen);
        // Index 0 is a placeholder and the users follow it. Cy is listed because Cy.res lies in
        // the new folder's Eye Cue Users.
        Assert.Contains("UsersDropdown: ---------- (0 ---------- | 1 Cy)", screen);
        Assert.Equal(other, PlayerPrefs.GetString("userProfileDir"));
        // Changing the folder clears the remembered user.
        Assert.Equal("", PlayerPrefs.GetString("selectedUser"));
        Directory.Delete(other, true);
    }

    [Fact]
    public void PickedUserIsTheOneTheReadSceneSavesFor()
    {
        StartWithUsers("Bob");
        // Picking the placeholder at index 0 stores an empty user.
        Do("pick UsersDropdown 0");
        Assert.Equal("", PlayerPrefs.GetString("selectedUser"));
        Do("pick UsersDropdown 1");
        Assert.Equal("Bob", PlayerPrefs.GetString("selectedUser"));
        Assert.Contains("SelectedUser: Bob", Do("press Read"));
    }

    [Fact]
    public void LanguageChangesLabelsAtOnceAndIsRemembered()
    {
        Activate();
        Player.Start();
        // Index 1 is the Traditional Chinese entry, and the labels change without a restart.
        Assert.Contains("Main.Find: 尋找", Do("pick LanguageDropdown 1"));
        // No user folder is saved in this test's fresh data folder, so Results gives its message,
        // now in the new language.
        Assert.Contains("請先在設定中選擇用戶資料夾", Do("press Results"));
        var screen = Player.Start();
        Assert.Contains("LanguageDropdown: 繁體", screen);
        Assert.Contains("Main.Read: 閱讀", screen);
        Assert.Contains("Main.Read: Read", Do("pick LanguageDropdown 0"));
    }

    [Fact]
    public void MenuButtonsOpenTheirScenes()
    {
        Activate();
        Player.Start();
        var screen = Do("press Results");
        Assert.StartsWith("== Main", screen);
        Assert.Contains("message: Please choose the user folder in Settings first. [OK]", screen);
        Assert.Contains("log: Scene 'Find' is not in this build", Do("press Find"));
        Assert.StartsWith("== Main", Do("press Color"));
        Assert.StartsWith("== Read", Do("press Read"));
        // This restarts the player with the folder set, so Results can now open.
        StartWithUsers("Ann");
        Assert.StartsWith("== Results", Do("press Results"));
        Do("escape", "press Exit");
        Assert.True(Engine.Quit);
    }
}
