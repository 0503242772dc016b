/*
 * Tests for the results screen. Each test drives the player through scripted commands passed to
 * Do, which returns a text dump of the screen. The tests then assert on list rows, open panels,
 * dropdown contents, ES3 result files, recordings and the "selectedUser" PlayerPrefs key. Every
 * test starts the player with StartWithUsers, and most first seed one user's records with Save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ResultsTests : PlayerTest
{
    [Fact]
    public void ListShowsTheSelectedUsersResultsNewestFirst()
    {
        // Records are saved with the read record dated earlier, so the list must reverse the saved
        // order for the later find record to land in row 0.
        Save("Ann", Record("read", "2026-01-02 10:00:00"), Record("find", "2026-01-03 09:00:00"));
        StartWithUsers("Ann", "Bob");
        var screen = Do("press Results");
        // The third column holds remarks, as RemarksAreSavedAndListed shows by replacing it. The
        // last column summarises by type: counts for find and completion time for read.
        Assert.Contains("row 0: Find | 2026-01-03 09:00:00 | steady | #FBD4CF | Total : 10 'C', Found : 2", screen);
        Assert.Contains("row 1: Read | 2026-01-02 10:00:00 | steady | #FBD4CF | Completion time : 42.5s", screen);
        // Index 0 is the "----------" placeholder entry, as the user deletion test shows, so
        // picking it lists no rows.
        Assert.DoesNotContain("row ", Do("pick UsersDropdown 0"));
        // Bob becomes selected through PlayerPrefs while his file is gone, so reopening the screen
        // must build an empty list from a missing file.
        File.Delete(UserFile("Bob"));
        PlayerPrefs.SetString("selectedUser", "Bob");
        Assert.DoesNotContain("row ", Do("escape", "press Results"));
    }

    [Fact]
    public void NewUserWithoutFileGetsAnEmptyOne()
    {
        StartWithUsers("Ann");
        Do("press Results");
        File.Delete(UserFile("Ann"));
        // Switching away and back reloads Ann after her file was deleted, and that reload must
        // write a file holding an empty "results" list.
        Do("pick UsersDropdown 0", "pick UsersDropdown 1");
        Assert.Empty(ES3.Load<List<ResultStruct>>("results", UserFile("Ann")));
    }

    [Fact]
    public void FindDetailsShowHitsInOrderAndMissedTargets()
    {
        Save("Ann", Record("find", "2026-01-03 09:00:00", glasses: false));
        StartWithUsers("Ann");
        var screen = Do("press Results", "select 0");
        Assert.Contains("panels: ResultDetailsPanel\n", screen);
        // The glasses: false argument surfaces as "Without colour glasses" in the details text.
        Assert.Contains("DetailsText: Without colour glasses / Time limit : 60s / Total : 10 'C', Found : 2 / Completion time : 42.5s", screen);
        var grid = Grid(screen);
        // Column 2 reads 2, *, 1 down the first three rows: hits become their order number and the
        // missed target becomes "*".
        Assert.Equal(new[] { "A", "B", "2", "D" }, grid[0].Take(4));
        Assert.Equal("*", grid[1][2]);
        Assert.Equal("1", grid[2][2]);
    }

    [Fact]
    public void ReadDetailsShowCuesAndReplayTheRecording()
    {
        Save("Ann", Record("read", "2026-01-02 10:00:00"));
        StartWithUsers("Ann");
        var screen = Do("press Results", "select 0");
        Assert.Contains("DetailsText: With gaps / With colour glasses / ABCDEFGHIJKLMNOPQRSTUVWXYZ / Completion time : 42.5s", screen);
        Assert.Equal(new[] { "Ag", "Br", "Cg" }, Grid(screen)[0].Take(3));
        // The first press starts playback, so the button shows pause. The second press pauses it,
        // which keeps the time at 2.1 through the next wait.
        Assert.Contains("[PlayButton pause]", Do("press AudioPlay", "wait 2"));
        Assert.Contains("AudioTimeText: 2.1", Do("press AudioPlay", "wait 1"));
        // A slider value of 0.5 gives 2.5s, which implies a 5s recording: 0.5 × 5 = 2.5.
        Assert.Contains("AudioTimeText: 2.5", Do("slide 0.5"));
        // From 2.5s, a 3s wait runs past the 5s end, so the slider resets to 0.00 and the button
        // returns to play.
        screen = Do("press AudioPlay", "wait 3");
        Assert.Contains("AudioProgressSlider: 0.00", screen);
        Assert.Contains("[PlayButton play]", screen);
    }

    [Fact]
    public void RemarksAreSavedAndListed()
    {
        Save("Ann", Record("find", "2026-01-03 09:00:00"));
        StartWithUsers("Ann");
        Do("press Results", "select 0", "type RemarksInput tired eyes", "press Save");
        // Restarting the player proves the remark was written to storage, not just held on screen.
        Player.Start();
        Assert.Contains("row 0: Find | 2026-01-03 09:00:00 | tired eyes |", Do("press Results"));
    }

    [Fact]
    public void DeletingAResultRemovesItsRecording()
    {
        Save("Ann", Record("read", "2026-01-02 10:00:00"), Record("read", "2026-01-04 10:00:00"));
        StartWithUsers("Ann");
        // Row 0 is the later read, so deleting it must remove only that record's recording and
        // leave one saved result.
        var screen = Do("press Results", "delete 0");
        Assert.Contains("row 0: Read | 2026-01-02 10:00:00", screen);
        Assert.DoesNotContain("row 1", screen);
        Assert.False(File.Exists(Recording("Ann", "2026-01-04 10:00:00")));
        Assert.True(File.Exists(Recording("Ann", "2026-01-02 10:00:00")));
        Assert.Single(ES3.Load<List<ResultStruct>>("results", UserFile("Ann")));
    }

    [Fact]
    public void UsersAreAddedRenamedAndDeleted()
    {
        StartWithUsers("Ann");
        Do("press Results", "press AddUser", "type PromptInput  ");
        // The input is whitespace only, so confirming leaves the prompt panel open.
        Assert.Contains("panels: UserPromptPanel", Do("press PromptConfirm"));
        Assert.Contains("PromptWarning: This user already exists.", Do("type PromptInput Ann", "press PromptConfirm"));
        Assert.Contains("UsersDropdown: Bob (", Do("type PromptInput Bob", "press PromptConfirm"));
        Assert.Contains("panels: \n", Do("press EditUser", "press PromptCancel"));
        Assert.Contains("UsersDropdown: Cy (", Do("press EditUser", "type PromptInput Cy", "press PromptConfirm"));
        // Deleting takes two confirmations, and the file survives the first.
        Assert.Contains("PromptMessage: Really delete every result of the user 'Cy'?", Do("press DeleteUser", "press PromptConfirm"));
        Assert.True(File.Exists(UserFile("Cy")));
        var screen = Do("press PromptConfirm");
        Assert.False(File.Exists(UserFile("Cy")));
        // After deletion the placeholder is selected and the remaining user moves to index 1.
        Assert.Contains("UsersDropdown: ---------- (0 ---------- | 1 Ann)", screen);
        Assert.Contains("UsersDropdown: Ann", Do("pick UsersDropdown 1"));
        Assert.Equal("Ann", PlayerPrefs.GetString("selectedUser"));
    }

    [Fact]
    public void RenamedUsersReadResultsStillOpen()
    {
        Save("Ann", Record("read", "2026-01-02 10:00:00"));
        StartWithUsers("Ann");
        Do("press Results", "press EditUser", "type PromptInput Bea", "press PromptConfirm");
        // After the rename, the recording is found under the new name, so the audio panel opens
        // too.
        Assert.Contains("panels: ResultDetailsPanel, ResultAudioPanel", Do("select 0"));
        Assert.True(File.Exists(Recording("Bea", "2026-01-02 10:00:00")));
    }

    [Fact]
    public void DeletedUsersResultsGoAndReadHidesSave()
    {
        Save("Ann", Record("read", "2026-01-02 10:00:00"));
        StartWithUsers("Ann");
        Assert.DoesNotContain("row ", Do("press Results", "press DeleteUser", "press PromptConfirm", "press PromptConfirm"));
        // Deleting the only user clears the stored selection to an empty string.
        Assert.Equal("", PlayerPrefs.GetString("selectedUser"));
        // Without a selected user, finishing a read game offers no save button.
        Assert.DoesNotContain("SaveAndContinueButton", Do("escape", "press Read", "press SettingsDone", "press StartGame", "press PlayDone"));
    }

    [Fact]
    public void EscapeGoesFromDetailsToListToMain()
    {
        Save("Ann", Record("find", "2026-01-03 09:00:00"));
        StartWithUsers("Ann");
        Do("press Results", "select 0");
        var screen = Do("escape");
        // The first escape closes the details panel but stays on Results. The second returns to
        // Main.
        Assert.StartsWith("== Results ==\npanels: \n", screen);
        Assert.Contains("row 0: Find", screen);
        Assert.StartsWith("== Main", Do("escape"));
    }
}
