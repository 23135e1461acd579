// Test helpers: the kiosk started as the host starts it, with its own settings, and the two robots played over loopback
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every kiosk writes the one shared settings file, so tests must not run in parallel.
/// </summary>
public sealed class Kiosk : IDisposable
{
    public static readonly string SettingsPath = Path.Combine(Application.dataPath, "..", "Settings.json");
    /// <summary>
    /// Fresh ports for each kiosk keep a former test's listeners out of the way.
    /// </summary>
    public readonly int Port = FreePort(), ApiPort = FreePort();
    public ScoresServer scores;
    public Robot first, second;

    // Settings for the robots on a free port and the scores stand-in, hosted here with players 1 to 12 (unless down)
    public Kiosk(int timer = 60, bool apiDown = false)
    {
        // Written before Start, since the kiosk reads its settings when it starts.
        File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(new { Host = "127.0.0.1", Port, Timer = timer, ApiUrl = "http://127.0.0.1:" + ApiPort }));
        string accounts = Path.Combine(AppContext.BaseDirectory, "accounts.csv");
        File.WriteAllLines(accounts, new[] { "email,password,name,UserID" }.Concat(Enumerable.Range(1, 12).Select(i => $"p{i}@kiosk.test,pass{i},Player {i},id{i}")));
        // When the API is down, nothing listens on ApiPort, so the kiosk's requests fail to
        // connect.
        scores = apiDown ? null : new ScoresServer(ApiPort, accounts);
    }

    public static void Start()
    {
        Engine.Builder = Scenes.Build;
        Engine.Load(0);
    }

    public void Dispose()
    {
        // Quit comes before the sockets close, so the robots can still read what the kiosk sends
        // on quitting.
        Engine.Quit();
        scores?.Dispose();
        first?.client.Close();
        second?.client.Close();
    }

    // Both robots linked, the second one the goalkeeper
    public void Link()
    {
        first = new Robot(Port, "R");
        second = new Robot(Port, "G");
        // Fails the test if both robots are not linked within five seconds.
        Until(() => GameInstance.instance.isClientOneThere && GameInstance.instance.isClientTwoThere);
    }

    // Started, linked, and on the registration page once its Start has run
    public void OpenRegistration()
    {
        Start();
        Link();
        Program.Tap("IdleManager ToRegistration");
        Until(() => Engine.Scene == 1);
        Engine.Frame();
    }

    /// <summary>
    /// Throws when no active object has the name.
    /// </summary>
    public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    // The text of an active object, null when none is shown
    public static string Text(string name) => GameObject.Find(name)?.GetComponent<TextMeshProUGUI>().text;

    // A score recorded at the stand-in as the kiosk submits it
    public void Submit(int player, int score)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{ApiPort}/submit-score");
        request.Headers.Add("Authorization", "Bearer id" + player);
        // ActivationId "2" is the one the kiosk submits with, so these scores land on the board it
        // reads.
        request.Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["ActivationId"] = "2", ["score"] = score.ToString() });
        Assert.True(new HttpClient().Send(request).IsSuccessStatusCode);
    }

    public static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The port is released so the kiosk or the server can bind it.
        listener.Stop();
        return port;
    }

    // Runs frames until the condition holds, for a few seconds at most
    public static void Until(Func<bool> condition, double seconds = 5)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition() && DateTime.Now < end)
        {
            Engine.Frame();
            Thread.Sleep(10);
        }
        // The condition is checked once more, so one that turns true at the very end still passes;
        // otherwise the test fails.
        Assert.True(condition());
    }
}

public sealed class Robot
{
    public TcpClient client;
    readonly StreamReader reader;
    Task<string> next;

    // Connects once the kiosk listens, and sends its first line, a moment later when delayed
    public Robot(int port, string firstLine, int delay = 0)
    {
        Kiosk.Until(() =>
        {
            try
            {
                // Refused connections are retried until the kiosk listens.
                client ??= new TcpClient("127.0.0.1", port);
            }
            catch (SocketException)
            {
            }
            return client != null;
        });
        reader = new StreamReader(client.GetStream());
        StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
        // The first line goes out from a timer so the constructor returns at once. A delay lets a
        // test look at the kiosk before this robot names its role.
        Task.Delay(delay).ContinueWith(_ => writer.WriteLine(firstLine), TaskContinuationOptions.ExecuteSynchronously);
    }

    // Reads lines, running frames meanwhile, until this one comes
    public bool Receives(string line, double seconds = 5)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            // A read still pending is kept across calls, so no line is lost between them.
            next ??= reader.ReadLineAsync();
            if (!next.IsCompleted)
            {
                // Frames run while waiting, since the kiosk only sends from its frame loop on this
                // thread.
                Engine.Frame();
                Thread.Sleep(10);
            }
            else
            {
                string received = next.Result;
                next = null;
                // A null line means the kiosk closed the connection, which ends the wait with
                // false.
                if (received == line || received == null)
                {
                    return received == line;
                }
            }
        }
        return false;
    }
}
