using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Assets.SimpleLocalization;
using UnityEngine;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the player on save data and a user folder of its own; the app reaches the licence server
// stand-in through http_proxy, as a user's machine would.
public abstract class PlayerTest : IDisposable
{
    /// <summary>
    /// One port serves the whole run, and it is safe to share only because tests never overlap.
    /// </summary>
    protected static readonly int Port = FreePort();
    protected readonly string Dir = Directory.CreateTempSubdirectory().FullName;
    protected readonly string Users;

    /// <summary>
    /// The variable is set before any test runs, so the player's requests to any host go to the
    /// loopback port.
    /// </summary>
    static PlayerTest() => Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);

    protected PlayerTest()
    {
        Users = Path.Combine(Dir, "Eye Cue Users");
        // Keeping PlayerPrefs.json inside the test folder means each test starts with no
        // preferences.
        Engine.DataDir = Path.Combine(Dir, "data");
        // An earlier test may have unplugged the microphone, so it is plugged back in here.
        Engine.MicrophoneConnected = true;
        LocalizationManager.Language = "English";
    }

    public void Dispose() => Directory.Delete(Dir, true);

    protected static void Activate(int daysSinceCheck = 0)
    {
        ES3.Save("device_id", SystemInfo.deviceUniqueIdentifier);
        ES3.Save("access_token", "token-1");
        // The check date is saved as yyyy-MM-dd, and daysSinceCheck of 1 gives yesterday's date.
        ES3.Save("lastCheckedDate", DateTime.Now.AddDays(-daysSinceCheck).ToString("yyyy-MM-dd"));
    }

    // Behind the licence, with the user folder chosen and these users, the first one selected.
    protected string StartWithUsers(params string[] names)
    {
        Activate();
        PlayerPrefs.SetString("userProfileDir", Dir);
        // An empty list of names saves an empty selected user.
        PlayerPrefs.SetString("selectedUser", names.FirstOrDefault() ?? "");
        // Files that already exist are left alone, so records written by Save before this call
        // survive.
        foreach (var name in names.Where(n => !File.Exists(UserFile(n))))
        {
            ES3.Save("results", new List<ResultStruct>(), UserFile(name));
        }
        return Player.Start();
    }

    protected string UserFile(string name) => Path.Combine(Users, name + ".res");

    /// <summary>
    /// Colons in the time become underscores, so 10:00:00 becomes 10_00_00 in the file name under
    /// Recordings/&lt;user&gt;.
    /// </summary>
    protected string Recording(string user, string dateTime) => Path.Combine(Users, "Recordings", user, dateTime.Replace(":", "_") + ".res");

    protected static string Do(params string[] actions)
    {
        var screen = "";
        foreach (var action in actions)
        {
            // Every screen is checked, but only the last one is returned.
            screen = Player.Act(action);
            Assert.DoesNotContain("error:", screen);
            Assert.DoesNotContain("can't do that", screen);
        }
        return screen;
    }

    // The grid's cells as printed, 11 a row: the character and its cue letter.
    protected static string[][] Grid(string screen) => screen.Split('\n').SkipWhile(l => !l.StartsWith("grid")).Skip(1).Take(10)
        .Select(l => Enumerable.Range(0, 11).Select(j => l.Substring(j * 4, 4).Trim()).ToArray()).ToArray();

    protected static ResultStruct Record(string type, string dateTime, bool glasses = true) => new ResultStruct
    {
        type = type,
        dateTime = dateTime,
        hasColorGlasses = glasses,
        hasSpace = true,
        characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ",
        color = new Color32(251, 212, 207, 255),
        remarks = "steady",
        grid = Enumerable.Repeat("ABCDEFGHIJK", 10).ToList(),
        colorPattern = Enumerable.Repeat("01010101010", 10).ToList(),
        completionTime = 42.5f,
        character = "C",
        count = 10,
        totalHits = 2,
        timeLimit = 60,
        positions = new List<int> { 2, 13, 24 },
        hits = new List<int> { 24, 2 },
    };

    protected void Save(string user, params ResultStruct[] records)
    {
        ES3.Save("results", records.ToList(), UserFile(user));
        foreach (var record in records.Where(r => r.type == "read"))
        {
            // Each read record gets a 5 s mono clip at 22050 Hz, which is 110250 samples.
            ES3.Save("recording", AudioClip.Create("", 5 * 22050, 1, 22050, false), Recording(user, record.dateTime));
        }
    }

    protected static IDisposable LicenceServerRunning(string version = "1.1")
    {
        var stop = new Stopper(new CancellationTokenSource());
        LicenceServer.Serve(Port, version, stop.Source.Token);
        return stop;
    }

    sealed record Stopper(CancellationTokenSource Source) : IDisposable
    {
        public void Dispose() => Source.Cancel();
    }

    static int FreePort()
    {
        // Port 0 lets the system pick a free port, and the listener is stopped again so the server
        // can bind the port later.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
