using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class ReadTests : PlayerTest
{
    /// <summary>
    /// A '1' marks a cell expected to print as a lone digit, and a '0' marks one that does not.
    /// </summary>
    static readonly string[] Pattern =
    {
        "11001001101", "10110010011", "10001101101", "11100010011", "10011100101",
        "10100011011", "11011001001", "10100110101", "11010001011", "10110100011",
    };

    [Fact]
    public void SettingsShapeTheGridAndAreSavedWithTheResult()
    {
        StartWithUsers("Ann");
        Do("press Read", "toggle HasSpaceToggle off", "toggle HasColorGlassesToggle on", "pick CharacterDropdown 3", "toggle C5 on");
        var screen = Do("press SettingsDone", "press StartGame");
        // FFFFB7 is the same colour as the Color32 (255, 255, 183) expected below, since hex B7 is
        // 183.
        Assert.Contains("grid, tint #FFFFB7:", screen);
        Do("wait 2", "press PlayDone", "press SaveAndContinue");

        var result = ES3.Load<List<ResultStruct>>("results", UserFile("Ann")).Single();
        Assert.False(result.hasSpace);
        Assert.True(result.hasColorGlasses);
        Assert.Equal(new Color32(255, 255, 183, 255), result.color);
        Assert.StartsWith("人日上下", result.characters);
        var grid = Grid(screen);
        for (var i = 0; i < 10; i++)
        {
            for (var j = 0; j < 11; j++)
            {
                // The printed cell is the saved character followed by g where the pattern has '0'
                // and by r where it has '1'.
                Assert.Equal(result.grid[i][j] + (result.colorPattern[i][j] == '0' ? "g" : "r"), grid[i][j]);
                Assert.Contains(result.grid[i][j], result.characters);
            }
        }
    }

    [Fact]
    public void GapsFollowThePatternAndTheRunEndsAtTheTimeLimit()
    {
        StartWithUsers("Ann");
        var grid = Grid(Do("press Read", "press SettingsDone", "press StartGame"));
        for (var i = 0; i < 10; i++)
        {
            for (var j = 0; j < 11; j++)
            {
                Assert.Equal(Pattern[i][j] == '1', grid[i][j].Length == 1 && char.IsDigit(grid[i][j][0]));
                // No two neighbouring non-empty cells in a row may be the same.
                Assert.True(j == 0 || grid[i][j] == "" || grid[i][j] != grid[i][j - 1]);
            }
        }
        // At 119.5 s the run is still going. After 1.5 s more it has ended, and the completion
        // time shows 120.0 s, the limit, not the 121 s waited.
        Assert.Contains("panels: PlayPanel", Do("wait 119.5"));
        var screen = Do("wait 1.5");
        Assert.Contains("panels: CompletionPanel\n", screen);
        Assert.Contains("ResultsText: Completion time : 120.0s", screen);
    }

    [Fact]
    public void SaveKeepsTheResultAndRecordingOnlyForASelectedUser()
    {
        StartWithUsers("Ann");
        Do("press Read", "press SettingsDone", "press StartGame", "wait 3", "press PlayDone", "type RemarksInput calm");
        Assert.StartsWith("== Main", Do("press SaveAndContinue"));
        var result = ES3.Load<List<ResultStruct>>("results", UserFile("Ann")).Single();
        Assert.Equal("calm", result.remarks);
        // The 3.1 expected here is the 3 s waited plus 0.1 s, the length of one engine frame.
        Assert.Equal(3.1f, result.completionTime, 3);
        Assert.Equal(3.1f, ES3.Load<AudioClip>("recording", Recording("Ann", result.dateTime)).length, 1);

        // Continue leaves without saving, and escape leaves Read, so one record remains.
        Assert.StartsWith("== Main", Do("press Read", "press SettingsDone", "press StartGame", "press PlayDone", "press Continue"));
        Assert.StartsWith("== Main", Do("press Read", "escape"));
        Assert.Single(ES3.Load<List<ResultStruct>>("results", UserFile("Ann")));

        // With the placeholder user picked, the completion panel has no save button.
        Do("pick UsersDropdown 0", "press Read", "press SettingsDone", "press StartGame");
        Assert.DoesNotContain("SaveAndContinueButton", Do("press PlayDone"));
    }

    [Fact]
    public void ReadSavedWithoutMicrophoneOpensWithoutRecording()
    {
        StartWithUsers("Ann");
        Engine.MicrophoneConnected = false;
        Do("press Read", "press SettingsDone", "press StartGame", "wait 1", "press PlayDone", "press SaveAndContinue", "press Results");
        Assert.Contains("panels: ResultDetailsPanel\n", Do("select 0"));
    }
}
