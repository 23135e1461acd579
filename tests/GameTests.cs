/*
 * Plays one round straight from the game page with a one-second timer: the first tap sends O to
 * both robots and holds the timer slider, the second sends S and E, and the round ends on scene 3
 * with a score of 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    [Fact]
    public void TheButtonStopsAndRestartsTheRobotAndTheEndKeepsTheScore()
    {
        using Kiosk kiosk = new Kiosk(timer: 1);
        Kiosk.Start();
        kiosk.Link();
        // Loading scene 2 directly skips the idle and registration pages.
        SceneManager.LoadScene(2);
        Kiosk.Until(() => Engine.Scene == 2 && GameInstance.instance.currentState == GameState.GameInProgressPage);
        Program.Tap("GameplayManager StartMovingTheGoalKeeper");
        Assert.Equal("Continue", Kiosk.Text("ContinueText"));
        Assert.True(kiosk.first.Receives("O"));
        Assert.True(kiosk.second.Receives("O"));
        // The first frame after the tap leaves the slider between 0.01 and 1, and the next frame
        // must leave it at exactly that value, so the countdown is held while the button reads
        // Continue.
        Engine.Frame();
        float left = Kiosk.Find<Slider>("TimerSlider").value;
        Assert.InRange(left, 0.01f, 1f);
        Engine.Frame();
        Assert.Equal(left, Kiosk.Find<Slider>("TimerSlider").value);

        Program.Tap("GameplayManager StartMovingTheGoalKeeper");
        Assert.Equal("Stop Robot", Kiosk.Text("ContinueText"));
        Assert.True(kiosk.first.Receives("S"));
        Assert.True(kiosk.second.Receives("E"));
        Assert.True(kiosk.first.Receives("E"));
        Kiosk.Until(() => Engine.Scene == 3);
        Assert.Equal(1, GameInstance.instance.score);
    }
}
