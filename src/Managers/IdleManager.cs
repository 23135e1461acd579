using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class IdleManager : MonoBehaviour
{
    public static IdleManager instance { get; private set; }

    [Header("something")]
    [SerializeField]
    private TextMeshProUGUI leaderboarTitle;

    [SerializeField]
    private GameObject leaderboardParent;
    [SerializeField]
    private GameObject startUI;

    // leaderboard list to hold the userInformation name and scores
    [Tooltip("The list will contain the list of each row, each rows(Parent) has 3 childs, number, name and score in that order")]
    [SerializeField]
    private List<GameObject> leaderboardList;
    //============================== Awake function ==============================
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
            // Only the first IdleManager registers. Any later one has already destroyed its whole
            // GameObject.
            instance = this;
        }
    }

    void Start()
    {
        // Initializing the game
        Initialize();

        // Getting the latest leaderboard values
        GettingAllUsers();

        TweeningStart();
        StartCoroutine(CheckClientExists());

    }

    void Update()
    {

    }

    //============================== Private Functions ==============================

    private void Initialize()
    {
        // Changing the game state to idle page
        GameInstance.instance.currentState = GameState.IdlePage;

        // Rows are taken in child order, so the hierarchy order is the rank order.
        // leaderboardList[i] assumes the serialized list starts empty.
        for (int i = 0; i < leaderboardParent.transform.childCount; i++)
        {
            leaderboardList.Add(leaderboardParent.transform.GetChild(i).gameObject);
            leaderboardList[i].SetActive(false);
        }
    }

    // This function will get the latest users from the server my local one is to be always equal to the live user
    public void GettingAllUsers()
    {
        // The callback runs when the fetch finishes. The order matters: copy, then sort, then
        // display, so the rows show sorted scores.
        StartCoroutine(GameInstance.instance.GetAllUsers(2, () =>
        {
            // Copying the live leaderboard information into the users locasl information
            CopyLiveLeaderboard();
            // Do the calculations on the users
            CalculateLeaderboards();
            ShowingLeaderboardUsers();
        }));

    }

    // This function will make sure that the local data base index is to be always equal to the live user data base with my changes implemented
    public void CopyLiveLeaderboard()
    {
        // Cleared first so that repeated fetches replace entries instead of appending duplicates.
        GameInstance.instance.currentUsersListLocalDatabase.users.Clear();
        // Go throught the live usder update
        for (int i = 0; i < GameInstance.instance.liveUserData.Count; i++)
        {
            // Add the new entry into the local databsse
            GameInstance.instance.currentUsersListLocalDatabase.users.Add(GameInstance.instance.AddNewEntry(GameInstance.instance.liveUserData[i].Name, GameInstance.instance.liveUserData[i].Score));
        }
    }

    // This function is to add users to the leaderboard list and to limit the amount of users to the leaderboard
    public void ShowingLeaderboardUsers()
    {
        // At most 10 rows are shown, so the parent needs at least that many children. After
        // CopyLiveLeaderboard the live and local counts are equal.
        if (GameInstance.instance.currentUsersListLocalDatabase.users.Count <= 10)
        {
            for (int i = 0; i < GameInstance.instance.liveUserData.Count; i++)
            {
                leaderboardList[i].SetActive(true);
            }
        }
        else
        {
            for (int i = 0; i < 10; i++)
            {
                leaderboardList[i].SetActive(true);
            }
        }

        if (GameInstance.instance.liveUserData.Count < 10)
        {
            for (int i = 0; i < GameInstance.instance.currentUsersListLocalDatabase.users.Count; i++)
            {
                // Child 1 holds the name and child 2 the score. Child 0, the rank number, keeps
                // its scene value.
                leaderboardList[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = GameInstance.instance.currentUsersListLocalDatabase.users[i].name;
                leaderboardList[i].transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = GameInstance.instance.currentUsersListLocalDatabase.users[i].score.ToString();
            }
        }
        else
        {
            for (int i = 0; i < 10; i++)
            {
                leaderboardList[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = GameInstance.instance.currentUsersListLocalDatabase.users[i].name;
                leaderboardList[i].transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = GameInstance.instance.currentUsersListLocalDatabase.users[i].score.ToString();
            }
        }
    }
    // This function will calculate the leaderboard values in the local game instance
    public void CalculateLeaderboards()
    {
        //Comparer class object implemented at the end of the script
        var scoreComparision = new ScoreCompartor();
        // Re arranging the full leaderboard locally
        GameInstance.instance.currentUsersListLocalDatabase.users.Sort(scoreComparision);
    }

    private void TweeningStart()
    {
        // This guard stops a second ping-pong loop being stacked on the same object.
        if (!LeanTween.isTweening(startUI))
            LeanTween.scale(startUI, Vector3.one * 0.8f, 2f).setEaseInOutSine().setLoopPingPong();
    }

    public void ToRegistration()
    {
        // Both clients must be connected. Otherwise the scene stays put and only a console message
        // is logged.
        if (GameInstance.instance.isClientOneThere && GameInstance.instance.isClientTwoThere)
            SceneManager.LoadScene(1);
        else
            print("Make sure that the robot is connected to the me");

    }
    private IEnumerator CheckClientExists()
    {
        // This polls every frame for the object's lifetime, so the prompt follows connection
        // changes. It stops when the object is destroyed.
        while (true)
        {
            if (!GameInstance.instance.isClientOneThere || !GameInstance.instance.isClientTwoThere)
            {
                startUI.GetComponent<TextMeshProUGUI>().text = "The robot isn't connected to this machine";
            }
            else if (GameInstance.instance.isClientOneThere && GameInstance.instance.isClientTwoThere)
            {
                startUI.GetComponent<TextMeshProUGUI>().text = "Tap anywhere to start the game";
            }
            yield return null;
        }
    }

    /// <summary>
    /// Orders users by descending score, so 50 comes before 30.
    /// </summary>
    public class ScoreCompartor : IComparer<GameInstance.User>
    {
        public int Compare(GameInstance.User x, GameInstance.User y)
        {
            if (x == null || y == null)
            {
                // A null entry compares as equal to anything, so sorting does not throw on it.
                return 0;
            }
            else
            {
                // The arguments are swapped to get descending order: x=30 and y=50 gives 1, which
                // puts 50 first.
                return y.score.CompareTo(x.score);
            }
        }
    }

}
