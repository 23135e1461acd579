/*
 * Shows the finished game's score and player name, and checks whether the score is higher than
 * every entry in the local leaderboard. It then submits the score through
 * GameInstance.SubmitUserData with userID and the fixed value 2. Whether that call succeeds or
 * fails, RestartGame waits 5 real-time seconds, clears the local list, writes the name and score
 * to CSV and loads scene 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
public class ScoreManager : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI scoreText;
    [SerializeField]
    private GameObject highestScoreText;
    [Header("Score Boarder related info")]
    [SerializeField]
    private TextMeshProUGUI insideNameText;
    [SerializeField]
    private TextMeshProUGUI insideScoreText;

    /// <summary>
    /// Starts true and is cleared by the loop in Start. For example, with stored scores 50 and 30,
    /// a score of 50 is not highest because ties count as not higher.
    /// </summary>
    [SerializeField]
    private bool isHighest = true;
    /// <summary>
    /// This property is per-object rather than static, so it is null in Awake and is set to this.
    /// </summary>
    public ScoreManager instance { get; private set; }


    void Awake()
    {
        // Validating the instance of the read is only one
        if (instance != null && instance != this)
        {
            // Destroy this object
            Destroy(this.gameObject);
        }
        else
        {
            instance = this;
        }
    }
    private void Start()
    {
        GameInstance.instance.currentState = GameState.ScorePage;
        scoreText.text = GameInstance.instance.score.ToString();
        insideNameText.text = GameInstance.instance.playerName;
        insideScoreText.text = GameInstance.instance.score.ToString();

        // With an empty local list, the player counts as the highest.
        if (GameInstance.instance.currentUsersListLocalDatabase.users.Count == 0)
        {
            TweeningHighscore();
        }
        else
        {
            for (int i = 0; i < GameInstance.instance.currentUsersListLocalDatabase.users.Count; i++)
            {
                if (GameInstance.instance.score <= GameInstance.instance.currentUsersListLocalDatabase.users[i].score)
                {
                    isHighest = false;
                    print("found smaller bye");
                    break;
                }
            }

            if (isHighest)
            {
                TweeningHighscore();
            }
            else
            {
                highestScoreText.SetActive(false);
            }
        }

        StartCoroutine(GameInstance.instance.SubmitUserData(GameInstance.instance.userID, 2, GameInstance.instance.score, (isSuccess) =>
        {
            if (isSuccess)
            {
                StartCoroutine(RestartGame());
            }
            else
            {
                print("failed to submit the score to the server");
                print("restarting the game");
                StartCoroutine(RestartGame());
                return;
            }
        }));
    }

    // Update is called once per frame
    void Update()
    {

    }

    private IEnumerator RestartGame()
    {
        // WaitForSecondsRealtime is not affected by Time.timeScale.
        yield return new WaitForSecondsRealtime(5f);
        GameInstance.instance.currentUsersListLocalDatabase.users.Clear();
        // The CSV row takes the name and score from the label texts shown on screen.
        GameInstance.instance.WriteCSV(insideNameText.text, insideScoreText.text);
        SceneManager.LoadScene(0);
    }

    private void TweeningHighscore()
    {
        highestScoreText.SetActive(true);
        // Ping-pongs the label's scale toward 0.7 over 2 seconds and keeps looping until the scene
        // changes.
        LeanTween.scale(highestScoreText, Vector3.one * 0.7f, 2f).setEaseInOutSine().setLoopPingPong();
    }

}
