/*
 * Checks the settings file: a first start writes the defaults, a file without ApiUrl still gets
 * the default address, and the values a Kiosk writes are the ones the running kiosk uses.
 */
using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void FirstStartWritesTheDefaultsAndALaterStartListensOnTheWrittenPort()
    {
        // Without a settings file, the start has to write one holding the defaults.
        File.Delete(Kiosk.SettingsPath);
        Kiosk.Start();      // no frame: nothing reaches the default scores address
        JObject written = JObject.Parse(File.ReadAllText(Kiosk.SettingsPath));
        Engine.Quit();
        Assert.Equal("127.0.0.1", (string)written["Host"]);
        Assert.Equal(25001, (int)written["Port"]);
        Assert.Equal(60, (int)written["Timer"]);
        Assert.Equal("https://admin.scores.example/system-admin/api/public", (string)written["ApiUrl"]);

        // A settings file from before the ApiUrl setting keeps the scores API
        File.WriteAllText(Kiosk.SettingsPath, "{\"Host\":\"127.0.0.1\",\"Port\":25001,\"Timer\":60}");
        Kiosk.Start();
        Engine.Quit();
        // The older file has no ApiUrl, yet the loaded settings carry the default address.
        Assert.Equal((string)written["ApiUrl"], GameInstance.instance.currentSettings.ApiUrl);

        using (Kiosk kiosk = new Kiosk(timer: 7))
        {
            Kiosk.Start();
            // Frames run until the Timer of 7 written by the Kiosk is read; the port must then
            // match the one it wrote.
            Kiosk.Until(() => GameInstance.instance.currentSettings.Timer == 7);
            Assert.Equal(kiosk.Port, GameInstance.instance.currentSettings.Port);
            // A robot connecting on that port shows the kiosk listens there; its client is closed
            // before the Kiosk is disposed.
            new Robot(kiosk.Port, "R").client.Close();
        }
    }
}
