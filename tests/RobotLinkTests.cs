/*
 * Checks the TCP link to the two robots: the greeting, the goalkeeper choice, the connectivity
 * check and the quit message, then a dropped robot sending the kiosk to scene 4 and a restart
 * keeping the same GameInstance.
 */
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class RobotLinkTests
{
    [Fact]
    public void BothRobotsAreGreetedPingedAndToldToStopOnQuit()
    {
        using Kiosk kiosk = new Kiosk();
        Kiosk.Start();
        kiosk.first = new Robot(kiosk.Port, "R");
        Kiosk.Until(() => GameInstance.instance.isClientOneThere);
        // With only the first robot linked, the tap to registration leaves the kiosk on scene 0
        // and shows the not-connected message.
        Program.Tap("IdleManager ToRegistration");
        Engine.Frame();
        Assert.Equal(0, Engine.Scene);
        Assert.Equal("The robot isn't connected to this machine", Kiosk.Text("StartText"));

        // The second robot connects at once but sends its G only after 300 milliseconds.
        kiosk.second = new Robot(kiosk.Port, "G", 300);
        Assert.True(kiosk.first.Receives("Welcome to server"));
        Assert.True(kiosk.second.Receives("Welcome to server"));
        // The robot that sent G, linked second, becomes goalkeeper index 1.
        Assert.Equal(1, GameInstance.instance.whichIsGoalKeeper);
        Kiosk.Until(() => Kiosk.Text("StartText") == "Tap anywhere to start the game");
        Assert.True(kiosk.second.Receives("Checking Connectivity"));

        // Quitting has to send x to each robot before the connections close.
        Engine.Quit();
        Assert.True(kiosk.first.Receives("x"));
        Assert.True(kiosk.second.Receives("x"));
    }

    [Fact]
    public void ADroppedRobotLeadsToTheLostConnectionPageAndRestartKeepsTheLink()
    {
        using Kiosk kiosk = new Kiosk();
        Kiosk.Start();
        kiosk.Link();
        GameInstance kept = GameInstance.instance;
        // A zero linger time makes Close reset the connection at once instead of closing it
        // gracefully.
        kiosk.second.client.LingerState = new LingerOption(true, 0);
        kiosk.second.client.Close();
        Kiosk.Until(() => Engine.Scene == 4);

        // A robot reconnecting while scene 4 is shown must be seen by the kept GameInstance before
        // Restart is tapped.
        kiosk.second = new Robot(kiosk.Port, "G");
        Kiosk.Until(() => kept.isClientTwoThere);
        Program.Tap("ErrorManager Restart");
        Kiosk.Until(() => Engine.Scene == 0 && Kiosk.Text("StartText") == "Tap anywhere to start the game");
        // After the restart GameInstance.instance is still the kept object, and FindObjectOfType
        // finds that object rather than another.
        Assert.Same(kept, GameInstance.instance);
        Assert.Same(kept, Object.FindObjectOfType<GameInstance>());
        Assert.Equal(1, kept.whichIsGoalKeeper);
    }
}
