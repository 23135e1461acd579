/*
 * Drives a timed round. Update shrinks a slider and counts the timer down while the robot moves.
 * When time runs out, it sends "E" to both clients, stores tempScore and loads the scores scene.
 * The stop/continue button sends "O" or "S" to both clients and flips isRobotMoving, which pauses
 * the countdown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class GameplayManager : MonoBehaviour
{
    [SerializeField]
    private float timer;
    [SerializeField]
    private float timerLimit= 60f;
    [SerializeField]
    private Slider timerSlider;
    

    public string msgTemp;
    public int tempScore;

    public bool isRobotMoving=true;
    public TextMeshProUGUI continueText;

    /// <summary>
    /// Awake keeps the first instance and destroys any later one.
    /// </summary>
    public static GameplayManager instance { get;  private set; }   // singleton instance 


   
    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            // This needs GameInstance.instance to exist already. The settings timer replaces the
            // serialized default.
            timerLimit = GameInstance.instance.currentSettings.Timer;
        }
    }
    
    void Start()
    {
        GameInstance.instance.currentState = GameState.GameInProgressPage;
        msgTemp = null;
        timer = timerLimit;
    }

    private void Update()
    {
        
        // The slider shows the remaining fraction. For example, 45 seconds left of a 60-second
        // limit sets the slider to 0.75.
        timerSlider.value = timer / timerLimit;
        if (isRobotMoving)
        {
            
            timer -= Time.deltaTime;
        }
        // The end-of-round branch is reached only once the timer hits zero, and the timer stops
        // falling while the robot is paused.
        if (timer <=0)
        {
            GameInstance.instance.WriteToClientOne("E");
            GameInstance.instance.WriteToClientTwo("E");
            GameInstance.instance.score = tempScore;
            SceneManager.LoadScene(3);  //Scenes.Scene[id] scores
        }
    }

    IEnumerator TimerCountdown()
    {
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            timerSlider.value = timer / timerLimit;
            // Each frame, this polls the goalkeeper client, and a "P" reply adds one point.
            msgTemp = GameInstance.instance.ReadFromClient(GameInstance.instance.whichIsGoalKeeper);
            MonoBehaviour.print(msgTemp);
            if (msgTemp == "P")
            {
                tempScore++;
            }
            yield return null;
        }

            timerSlider.value = timer / timerLimit;
            MonoBehaviour.print("telling the client to stop");
            GameInstance.instance.WriteToClientOne("E");
            GameInstance.instance.WriteToClientTwo("E");
            GameInstance.instance.score = tempScore;
            SceneManager.LoadScene(3);  //Scenes.Scene[id] scores
    
        yield return null;
    }

    public void StartMovingTheGoalKeeper()
    {
        // Stopping the robot sends "O", pauses the timer and adds a point. Pressing again sends
        // "S" and resumes the robot.
        if (isRobotMoving)
        {
            GameInstance.instance.WriteToClientOne("O");
            GameInstance.instance.WriteToClientTwo("O");
            isRobotMoving = false;
            tempScore++;

            continueText.text = "Continue";
        }
        else
        {
            GameInstance.instance.WriteToClientOne("S");
            GameInstance.instance.WriteToClientTwo("S");
            isRobotMoving = true;

            continueText.text = "Stop Robot";
        }
    }
}
