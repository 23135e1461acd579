// Test helpers: the kiosk started as the host starts it, with its own settings, and the two robots played over loopback
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Kiosk : IDisposable
{
    public static readonly string SettingsPath = Path.Combine(Application.dataPath, "..", "Settings.json");
    public readonly int Port = FreePort();
    public Robot first, second;

    public Kiosk(int timer = 60, bool start = true)
    {
        File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(new { Host = "127.0.0.1", Port, Timer = timer }));
        if (start)
        {
            Start();
        }
    }

    public static void Start()
    {
        Engine.Builder = index => new GameObject("GameInstance").AddComponent<GameInstance>();
        Engine.Load(0);
    }

    public void Dispose()
    {
        Engine.Quit();
        first?.client.Close();
        second?.client.Close();
    }

    public static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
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
        Assert.True(condition());
    }
}

public sealed class Robot
{
    public TcpClient client;
    readonly StreamReader reader;
    Task<string> next;

    // Connects once the kiosk listens, and sends its first line
    public Robot(int port, string firstLine)
    {
        Kiosk.Until(() =>
        {
            try
            {
                client = new TcpClient("127.0.0.1", port);
            }
            catch (SocketException)
            {
            }
            return client != null;
        });
        reader = new StreamReader(client.GetStream());
        new StreamWriter(client.GetStream()) { AutoFlush = true }.WriteLine(firstLine);
    }

    // Reads lines, running frames meanwhile, until this one comes
    public bool Receives(string line, double seconds = 5)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            next ??= reader.ReadLineAsync();
            if (!next.IsCompleted)
            {
                Engine.Frame();
                Thread.Sleep(10);
            }
            else
            {
                string received = next.Result;
                next = null;
                if (received == line || received == null)
                {
                    return received == line;
                }
            }
        }
        return false;
    }
}
