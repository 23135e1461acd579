/*
 * Covers the scores server as the kiosk uses it: the idle leaderboard's order, its size and its
 * failure page, login with the keyboard and the refusal message, and a round whose score beats the
 * board, is submitted, is written to the day's report and is shown.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ScoresTests
{
    [Fact]
    public void TheIdlePageShowsTheTenBestHighestFirstInFilledRowsOnly()
    {
        using Kiosk kiosk = new Kiosk();
        // Scores are recorded before the kiosk starts, so the idle page's first fetch already
        // finds them.
        kiosk.Submit(1, 30);
        kiosk.Submit(2, 50);
        kiosk.Submit(3, 40);
        Kiosk.Start();
        Kiosk.Until(() => Kiosk.Text("Name3") != null);
        Assert.Equal(new[] { "Player 2", "Player 3", "Player 1" }, new[] { Kiosk.Text("Name1"), Kiosk.Text("Name2"), Kiosk.Text("Name3") });
        // Only three scores exist, so the fourth row stays inactive and is not found.
        Assert.Null(GameObject.Find("Row4"));

        // Players 4 to 12 add scores 4 to 12, twelve in all: sorted they run 50, 40, 30, 12, 11
        // and on down, so row 4 is Player 12 and row 10, the last, is Player 6, while the scores 5
        // and 4 are left out.
        for (int player = 4; player <= 12; player++)
        {
            kiosk.Submit(player, player);
        }
        SceneManager.LoadScene(0);
        Kiosk.Until(() => Kiosk.Text("Name10") == "Player 6");
        Assert.Equal("50", Kiosk.Text("Score1"));
        Assert.Equal("Player 12", Kiosk.Text("Name4"));

        // With the scores server closed, the fetch gets no answer and the kiosk moves to scene 5.
        kiosk.scores.Dispose();
        SceneManager.LoadScene(0);
        Kiosk.Until(() => Engine.Scene == 5);
    }

    [Fact]
    public void LoginKeepsThePlayerAndStartsTheGameWhileARefusalShowsTheServersMessage()
    {
        using Kiosk kiosk = new Kiosk();
        kiosk.OpenRegistration();
        // Focusing a field raises the keyboard to y -626 and hides the Login button; HideKeyboard
        // lowers the keyboard to -1275.
        Transform keyboard = GameObject.Find("Keyboard").transform;
        Program.Tap("Keyboard SetInputField Email");
        Engine.Frame();
        Assert.Equal(-626f, keyboard.localPosition.y);
        Assert.Null(GameObject.Find("Login"));
        Program.Tap("RegisterationManager HideKeyboard");
        Assert.Equal(-1275f, keyboard.localPosition.y);
        TMP_InputField password = Kiosk.Find<TMP_InputField>("Password");
        // Each toggle flips the password field between shown and hidden content.
        Program.Tap("RegisterationManager TogglePassword");
        Assert.Equal(TMP_InputField.ContentType.Standard, password.contentType);
        Program.Tap("RegisterationManager TogglePassword");
        Assert.Equal(TMP_InputField.ContentType.Password, password.contentType);

        // With the email filled and the password not set by the test, submitting leaves the Login
        // button interactable.
        Kiosk.Find<TMP_InputField>("Email").text = "p3@kiosk.test";
        Program.Tap("RegisterationManager SubmitInformation");
        Assert.True(Kiosk.Find<Button>("Login").interactable);
        // A wrong password gets a 401 from the scores server, whose message is shown under the
        // email while the kiosk stays on scene 1.
        password.text = "wrong";
        Program.Tap("RegisterationManager SubmitInformation");
        Kiosk.Until(() => Kiosk.Text("InvalidEmail") == "Wrong email or password");
        Assert.Equal(1, Engine.Scene);

        // Once signed in, the kiosk keeps the name, ID, email and password on the GameInstance,
        // and both robots receive S.
        password.text = "pass3";
        Program.Tap("RegisterationManager SubmitInformation");
        Kiosk.Until(() => Engine.Scene == 2);
        Assert.Equal(new[] { "Player 3", "id3", "p3@kiosk.test", "pass3" },
            new[] { GameInstance.instance.playerName, GameInstance.instance.userID, GameInstance.instance.email, GameInstance.instance.password });
        Assert.True(kiosk.first.Receives("S"));
        Assert.True(kiosk.second.Receives("S"));
    }

    [Fact]
    public void AScoreAboveTheLeaderboardShowsTheBannerReachesTheServerAndIsReported()
    {
        using Kiosk kiosk = new Kiosk(timer: 1);
        // Player 1's 0 is the best on the board, so the round's score of 1 is above it.
        kiosk.Submit(1, 0);
        // The report is named by the current month and day and is deleted first, so its lines come
        // from this round.
        string report = Path.Combine(Application.dataPath, "..", $"RoboKeeper_Report_{DateTime.Now.Month}_{DateTime.Now.Day}.csv");
        File.Delete(report);
        Kiosk.Start();
        kiosk.Link();
        Kiosk.Until(() => Kiosk.Text("Name1") == "Player 1");
        Program.Tap("IdleManager ToRegistration");
        Kiosk.Until(() => Engine.Scene == 1);
        Kiosk.Find<TMP_InputField>("Email").text = "p2@kiosk.test";
        Kiosk.Find<TMP_InputField>("Password").text = "pass2";
        Program.Tap("RegisterationManager SubmitInformation");
        Kiosk.Until(() => Engine.Scene == 2);
        Program.Tap("GameplayManager StartMovingTheGoalKeeper");
        Program.Tap("GameplayManager StartMovingTheGoalKeeper");
        Kiosk.Until(() => Engine.Scene == 3);
        Engine.Frame();
        // One frame after reaching scene 3 the banner for beating the best score is shown.
        Assert.NotNull(GameObject.Find("HighestScore"));
        Assert.Equal(GameState.ScorePage, GameInstance.instance.currentState);

        // The score page returns to scene 0 on its own, given up to 8 seconds.
        Kiosk.Until(() => Engine.Scene == 0, 8);
        // The report holds a header, then one row per round with name, score and a time of two
        // numbers joined by a colon.
        string[] lines = File.ReadAllLines(report);
        Assert.Equal("Name,Score,Time", lines[0]);
        Assert.Matches(@"^Player 2,1,\d+:\d+$", lines[1]);
        // The board, fetched again on the idle page, puts Player 2's 1 at the top.
        Kiosk.Until(() => Kiosk.Text("Name1") == "Player 2" && Kiosk.Text("Score1") == "1");

        // A refused score still goes back to the idle page
        GameInstance.instance.userID = "unknown";
        // No account has the ID unknown, so the scores server answers this round's submission with
        // 401.
        SceneManager.LoadScene(3);
        Kiosk.Until(() => Engine.Scene == 3);
        Kiosk.Until(() => Engine.Scene == 0, 8);
    }
}
