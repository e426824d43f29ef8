/*
 * Base class for all tour tests. It starts one shared server for every test, from the Server
 * assembly's entry point, serving files written to a temporary folder. Each new test object gets
 * fresh PlayerPrefs and StreamingAssets locations and captures the console. The protected helpers
 * drive the host with command lines and read the resulting objects, texts and captured output.
 * Parallel runs are turned off because PlayerPrefs, the StreamingAssets path, Host.server and the
 * console are all shared global state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test drives the scenes through the host, on empty PlayerPrefs and StreamingAssets, with the
/// console as its screen. The stand-in server runs on a free loopback port and serves EN/1..13.ogg,
/// EL/1..5.ogg and logo.png.
/// </summary>
public abstract class TourTest
{
    /// <summary>
    /// Declared before Server because static fields initialise in text order, and Start needs this
    /// folder to exist already.
    /// </summary>
    static readonly string Files = Served();
    protected static readonly string Server = Start(Files);
    protected readonly StringWriter Shown = new StringWriter();

    protected TourTest()
    {
        // Every Folder call creates a new temporary directory, so each test starts with empty
        // PlayerPrefs and StreamingAssets and sees no other test's files.
        PlayerPrefs.filePath = Path.Combine(Folder(), "PlayerPrefs.txt");
        Application.streamingAssetsPath = Path.Combine(Folder(), "StreamingAssets");
        // Resets the server address, since a test may point Host.server at a dead port.
        Host.server = Server;
        // All console output from the host is kept in Shown, which Lines and Drawn then search.
        Console.SetOut(Shown);
    }

    protected static void Do(params string[] lines)
    {
        foreach (var line in lines) Host.Do(line);
    }

    /// <summary>
    /// Passing true includes inactive objects. The call throws if no object of the type exists.
    /// </summary>
    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>(true)[0];

    /// <summary>
    /// Each index picks a child of the previous transform. For example, (0, 3) is the fourth child
    /// of the first child.
    /// </summary>
    protected static GameObject Child(GameObject o, params int[] path) =>
        path.Aggregate(o.transform, (t, i) => t.GetChild(i)).gameObject;

    protected static string Text(GameObject dialog, int child) => Child(dialog, 0, child).GetComponent<Text>().text;

    protected string[] Lines() => Shown.ToString().Split(Environment.NewLine);

    /// <summary>
    /// A texture counts as drawn when some console line starts with "drawn:" and mentions its name.
    /// </summary>
    protected bool Drawn(string texture) => Lines().Any(l => l.StartsWith("drawn:") && l.Contains(texture));

    protected static string Narration(string language, int n) => Path.Combine(Application.streamingAssetsPath, language, n + ".ogg");

    protected static int FreePort()
    {
        // Binding port 0 makes the OS choose a free loopback port. Stopping the listener at once
        // leaves that port unbound for the caller.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static string Folder() => Directory.CreateTempSubdirectory("tour").FullName;

    static string Served()
    {
        string files = Folder();
        foreach (var (language, count) in new[] { ("EN", 13), ("EL", 5) })
        {
            Directory.CreateDirectory(Path.Combine(files, language));
            // Each file holds its language and number; for example, EN/13.ogg holds "EN 13". Tests
            // use this to tell server copies from files written locally.
            for (int i = 1; i <= count; i++) File.WriteAllText(Path.Combine(files, language, i + ".ogg"), language + " " + i);
        }
        File.WriteAllBytes(Path.Combine(files, "logo.png"), Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
        return files;
    }

    static string Start(string files)
    {
        string url = "http://127.0.0.1:" + FreePort();
        var main = Assembly.Load("Server").EntryPoint;
        var args = new[] { "--urls", url, "--files", files, "--Logging:LogLevel:Default=Warning" };
        // A background thread lets the test process exit while the server's entry point is still
        // running.
        new Thread(() => main.Invoke(null, new object[] { args })) { IsBackground = true }.Start();
        using var client = new HttpClient();
        // Polls for up to about ten seconds: 100 tries, 100 ms apart. A refused connection
        // surfaces as an AggregateException from Wait, and any response ends the wait.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                client.GetAsync(url).Wait();
                break;
            }
            catch (AggregateException)
            {
                Thread.Sleep(100);
            }
        }
        return url;
    }
}
