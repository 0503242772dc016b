using System;
using System.IO;
using UnityEngine;
using Xunit;

public class LicenceTests : PlayerTest
{
    [Fact]
    public void ActivationMessagesAndTheServerRefusingEveryCode()
    {
        Player.Start();
        using (LicenceServerRunning())
        {
            // The code typed here is only blank text, and the test expects the prompt for a code
            // rather than a refusal from the server.
            Assert.Contains("ActivationMessage: Please enter the activation code.", Do("type ActivationCode  ", "press Activate"));
            Assert.Contains("ActivationMessage: Activation failed.", Do("type ActivationCode abc-123", "press Activate"));
        }
        // The server was stopped when the using block ended, so this press finds nothing on the
        // proxy port.
        Assert.Contains("ActivationMessage: Activation needs an internet connection.", Do("press Activate"));
        // Neither failed attempt may leave a device id saved.
        Assert.Equal("", ES3.Load("device_id", ""));
        Assert.Contains("panels: ActivationPanel", Player.Start());
    }

    [Fact]
    public void RefusedDailyCheckClearsTheActivation()
    {
        // One day since the last check makes the saved date yesterday's, so this start is expected
        // to check with the server.
        Activate(daysSinceCheck: 1);
        using (LicenceServerRunning())
        {
            // Right after starting, no panel is open while the check is under way.
            Assert.Contains("panels: \n", Player.Start());
            // This gives the check's coroutine a turn on the engine clock while the server is
            // still up.
            Do("wait 0.1");
        }
        // Each load defaults to "x", so the sum is empty only if all three keys are still saved
        // and each holds an empty string. A missing key would add an "x".
        Assert.Equal("", ES3.Load("device_id", "x") + ES3.Load("access_token", "x") + ES3.Load("lastCheckedDate", "x"));
        Assert.Contains("panels: ActivationPanel", Player.Start());
    }

    [Fact]
    public void RefusedDeactivationKeepsTheActivation()
    {
        Activate();
        Player.Start();
        var requests = new StringWriter();
        // Console output is captured before the server starts, because the test looks for the
        // request line in it.
        Console.SetOut(requests);
        using (LicenceServerRunning())
        {
            Assert.Contains("log: Deactivation failed", Do("press Deactivate"));
        }
        // The query carries the token that Activate saved and this machine's device id.
        Assert.Contains("/deactivation.php?app_id=eyecue&access_token=token-1&device_id=" + SystemInfo.deviceUniqueIdentifier, requests.ToString());
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, ES3.Load("device_id", ""));
    }

    [Fact]
    public void SettingsShowTheLatestVersion()
    {
        Activate();
        Player.Start();
        using (LicenceServerRunning("2.3.1"))
        {
            Assert.Contains("VersionMessage: Latest version: 2.3.1", Do("press Settings"));
        }
    }
}
