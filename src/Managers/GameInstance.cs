/*
 * Keeps one persistent game manager that hosts a TCP server for two robot clients, starts two
 * helper executables, keeps JSON settings, appends results to a daily CSV report and talks to a
 * scores web API. Awake enforces a single instance, runs Initialize to load or create the settings
 * and build the API URLs, and starts the connectivity heartbeat. Start then opens the listener on
 * a background thread and launches the executables. Update keeps polling WaitForClient until both
 * client slots are filled, and socketReady gates every socket read, write and close. The web
 * coroutines report back through callbacks or by loading scene 5.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using UnityEngine;
using System;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Diagnostics;

/// <summary>
/// Only one copy survives, because Awake destroys any later one. Other scripts reach it through the
/// static instance property.
/// </summary>
public class GameInstance : MonoBehaviour
{
    [Header("Player Information ")]
    [SerializeField]
    public string playerName;
    [SerializeField]
    public string email;
    [SerializeField]
    public string username;
    [SerializeField]
    public string password;
    [SerializeField]
    public string mobileNumber;
    [SerializeField]
    public int score;
    [SerializeField]
    public string userID;
    [SerializeField]
    public string activationID;
    [SerializeField]
    public string receivedMessage;
    /// <summary>
    /// Filled from the error body of a failed login, with its messages joined by '.'. A later
    /// failure whose body has no messages leaves the earlier text in place.
    /// </summary>
    public string errorMsg;



    [Header("The current state of the game:")]
    [SerializeField]
    public GameState currentState;

    [Header("Server section")]
    TcpListener myServer;
    /// <summary>
    /// The first accepted connection. Update, WaitForClient and the heartbeat test for null here to
    /// decide whether this slot is free.
    /// </summary>
    public TcpClient theFirstClient;
    NetworkStream theFirstStream;
    StreamWriter theFirstWriter;
    StreamReader theFirstReader;
    public TcpClient theSecondClient;
    NetworkStream theSecondStream;
    StreamWriter theSecondWriter;
    StreamReader theSecondReader;

    Thread serverThread;
    Thread clientOneThread;
    /// <summary>
    /// Set to true inside WaitForClient so the handshake can read and write. Update sets it back to
    /// false on every frame where either slot is empty, so after Update it stays true only while
    /// both clients are connected.
    /// </summary>
    internal Boolean socketReady = false;
    /// <summary>
    /// Stays -1 until a client sends the role line "G". It then holds that client's slot index, 0
    /// or 1, which matches the numbers ReadFromClient takes.
    /// </summary>
    public int whichIsGoalKeeper = -1;
    public string errorCatcher = "";

    [Header("Client secton")]
    public int numberOfClients = 0;
    public bool isClientOneThere, isClientTwoThere = false;

    [Header("Python Script section")]
    [SerializeField]
    String roboKeeperApplication;
    /// <summary>
    /// Kept as the process name, not the Process object, because shutdown kills by name through
    /// Process.GetProcessesByName.
    /// </summary>
    Process roboKeeperProcess;
    [SerializeField]
    String goalKeeperApplication;
    Process goalKeeperProcess;

    [Header("Settings section")]
    [SerializeField]
    string settingsPath;
    [SerializeField]
    public Settings currentSettings;

    [Header("Loading & Saving section")]
    public String filename = "";
    /// <summary>
    /// Nothing in this class adds to it. LoadCSV builds User objects through AddNewEntry, which
    /// returns them without storing them here.
    /// </summary>
    public UserList currentUsersListLocalDatabase = new UserList();

    //Server  information apis

    string urlBasic = "https://admin.scores.example/system-admin/api/public";
    string urlAddressLogin = "https://admin.scores.example/system-admin/api/public/login";
    string urlAddressSubmit = "https://admin.scores.example/system-admin/api/public/submit-score";
    string urlAddressGetAllUsers = "https://admin.scores.example/system-admin/api/public/all-users";
    /// <summary>
    /// Replaced as a whole by GetAllUsers, so entries added earlier through AddUserEntry are lost
    /// when a fetch succeeds.
    /// </summary>
    public List<data> liveUserData = new List<data>();

    [System.Serializable]
    public class Settings {

        public string Host;
        public int Port;
        public int Timer;
        /// <summary>
        /// Initialize fills this in when it is empty, so a settings file saved before this field
        /// existed still yields working URLs.
        /// </summary>
        public string ApiUrl;   // the scores API, urlBasic by default
        public Settings(string h, int p, int t)
        {
            Host = h;
            Port = p;
            Timer = t;
        }

    }
    [System.Serializable]
    public class User
    {
        public string name;
        public int score;

        public User(string n,  int sc)
        {
            name = n;
            score = sc;
        }
    }

    [Serializable]
    public class UserList
    {
        public List<User> users;
    }

    //Response structures for login
    [Serializable]
    public class LoginData
    {
        public string status;
        public int code;
        public string name;
        public string UserID;
    }

    [Serializable]
    public class ErrorData
    {
        public string status;
        public int code;
        public string[] errorMessages;
    }

    [Serializable]
    public class    AllUsersData
    {
        public string status;
        public int code;
        public List<data> users;
    }

    [Serializable]
    public class data
    {
        /// <summary>
        /// Name and Score must match the key casing in the all-users response so that JsonUtility
        /// can fill them.
        /// </summary>
        public string Name;
        public int Score;

        /// <summary>
        /// Only the name and the score are stored. The email and phone arguments are accepted but
        /// kept nowhere.
        /// </summary>
        public data( string n, string em, string ph, int sc)
        {
            Name = n;
            Score = sc;
        }
    }



    public static GameInstance instance { get; private set; }   // singleton instance 


    private void Awake()
    {
        // A duplicate GameObject is destroyed before it can run Initialize or start a second
        // heartbeat.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);          //disable that when game goes to the web
            Initialize();
            // The heartbeat coroutine runs from Awake onward and does nothing until a first client
            // connects.
            StartCoroutine(CheckRobotConnectivity());
        }
    }

    /// <summary>
    /// The listener runs on a background thread, so its first WaitForClient call does not hold up
    /// the main loop. The same call from Update takes any later connections.
    /// </summary>
    void Start()
    {
        //SETUP SERVER
        serverThread = new Thread(new ThreadStart(SetupServer));
        serverThread.IsBackground = true;   //Keeps alive in the background
        serverThread.Start();
        //Python app section

        StartCoroutine(PythonApplicationStart());


    }

    private void Update()
    {

        // The slots are filled in order: the first while theFirstClient is null, then the second.
        // Clearing socketReady after each call means the write and read helpers stay off until
        // both clients are present.
        if (theFirstClient == null)
        {
            WaitForClient();

            socketReady = false;
        }
        else if (theSecondClient == null)
        {
            WaitForClient();

            socketReady = false;
        }
        else
        {
            socketReady = true;
        }


    }

    private void Initialize()
    {
        // Both paths sit one folder above Application.dataPath, next to the executable rather than
        // inside the data folder.
        settingsPath = Application.dataPath + "/../Settings.json";
        // Month and day are not zero-padded. The report name still differs for each day of the
        // year, but the same names come back every year.
        string date = System.DateTime.Now.Month.ToString() + "_" + System.DateTime.Now.Day.ToString();
        filename = Application.dataPath + "/../RoboKeeper_Report_" + date + ".csv";
        if (!File.Exists(settingsPath))
        {
            // Dispose releases the handle that File.Create opens, so WriteAllText in
            // SaveSettingsToJson can write the file.
            File.Create(settingsPath).Dispose();
            currentSettings.Host = "127.0.0.1";
            currentSettings.Port = 25001;
            currentSettings.Timer = 60;
            currentSettings.ApiUrl = urlBasic;
            SaveSettingsToJson();
        } else
        {
            LoadSettingsFromJson();
        }
        if (String.IsNullOrEmpty(currentSettings.ApiUrl)) currentSettings.ApiUrl = urlBasic;    // a settings file written before ApiUrl
        // The endpoints are built by plain concatenation, so an ApiUrl of "X" gives "X/login",
        // "X/submit-score" and "X/all-users".
        urlAddressLogin = currentSettings.ApiUrl + "/login";
        urlAddressSubmit = currentSettings.ApiUrl + "/submit-score";
        urlAddressGetAllUsers = currentSettings.ApiUrl + "/all-users";

        
    }


    IEnumerator PythonApplicationStart()
    {
        //start RoboKeeper app
        roboKeeperProcess = new Process();
        roboKeeperProcess.StartInfo.FileName = Application.dataPath + "/../RoboKeeper.exe";
        
        // WaitUntil checks its predicate every frame, so Start() is called again on each frame
        // until it returns true. If the executable is missing, Start throws, the coroutine ends
        // and the name field stays empty.
        yield return new WaitUntil(() => roboKeeperProcess.Start());
        roboKeeperApplication = roboKeeperProcess.ProcessName;
        // The goalkeeper app is started half a second after the robot app.
        yield return new WaitForSeconds(0.5f);
        goalKeeperProcess = new Process();
        goalKeeperProcess.StartInfo.FileName = Application.dataPath + "/../GoalKeeper.exe";
        //begin the script initialization
        yield return new WaitUntil(() => goalKeeperProcess.Start());
        goalKeeperApplication = goalKeeperProcess.ProcessName;
    }
    private void SetupServer()
    {
        try
        {
            // IPAddress.Parse needs Host to be a numeric IP literal. A host name makes Parse throw
            // a FormatException, which the SocketException handler below does not catch.
            myServer = new TcpListener(IPAddress.Parse(currentSettings.Host), currentSettings.Port);
            myServer.Start();
            UnityEngine.Debug.Log("The server started listening on :" + currentSettings.Host + ":" + currentSettings.Port);
            // This runs once on the background thread. If nobody is connecting yet, Pending() is
            // false and the method returns, leaving later connections to Update.
            WaitForClient();
        }

        catch (SocketException socketException)
        {
            UnityEngine.Debug.Log("Socket Exception " + socketException);
        }
    }

    private void WaitForClient()
    {
        if (myServer != null)
        {
            // Pending() returns at once, so the per-frame calls from Update do not block while no
            // connection is waiting.
            if (myServer.Pending())
            {
                if (theFirstClient == null)
                {
                    theFirstClient = myServer.AcceptTcpClient();
                    socketReady = true;
                    isClientOneThere = true;
                    numberOfClients += 1;
                    theFirstStream = theFirstClient.GetStream();
                    theFirstReader = new StreamReader(theFirstStream);
                    theFirstWriter = new StreamWriter(theFirstStream);
                    // This can block the calling thread for up to 1000 ms. When called from
                    // Update, that means the main thread.
                    SpinWait.SpinUntil(() => theFirstStream.DataAvailable, 1000);   //the role line may come a moment after connecting
                } else if (theSecondClient == null)
                {
                    theSecondClient = myServer.AcceptTcpClient();
                    socketReady = true;
                    isClientTwoThere = true;
                    numberOfClients += 1;
                    theSecondStream = theSecondClient.GetStream();
                    theSecondReader = new StreamReader(theSecondStream);
                    theSecondWriter = new StreamWriter(theSecondStream);
                    SpinWait.SpinUntil(() => theSecondStream.DataAvailable, 1000);   //the role line may come a moment after connecting
                }

                // Both checks run after every accept. Accepting the second client therefore also
                // tries a read from the first client, which returns "" if it has sent nothing, and
                // sends it the welcome again.
                try
                {
                    if(theFirstClient != null)
                    {
                        receivedMessage = ReadFromClient(0);
                        MonoBehaviour.print(receivedMessage);
                        // A client that sends anything other than "G" gets the welcome but leaves
                        // whichIsGoalKeeper unchanged.
                        if (receivedMessage == "G")
                        {
                            whichIsGoalKeeper = 0;
                        }
                        WriteToClientOne("Welcome to server");
                        MonoBehaviour.print("Sent to client");
                    }
                    if(theSecondClient != null)
                    {
                        receivedMessage = ReadFromClient(1);
                        MonoBehaviour.print(receivedMessage);
                        if (receivedMessage == "G")
                        {

                            whichIsGoalKeeper = 1;
                        }
                        WriteToClientTwo("Welcome to server");
                        MonoBehaviour.print("Sent to client");

                    }
                    

                   
                    
                }
                catch(Exception e)
                {
                    // On any handshake error the first slot is closed and cleared, and the
                    // lost-connection scene loads. A cleared slot is free for Update to fill with
                    // the next connection.
                    UnityEngine.Debug.LogError("there was an exception of " + e);
                    errorCatcher = e.Source;
                    theFirstClient.Close();
                    isClientOneThere = false;
                    theFirstClient = null;
                    MonoBehaviour.print("will listen again for client");
                    SceneManager.LoadScene(4);      //lost connection scene
                }

            }
        }
    }
    /// <summary>
    /// Does nothing while socketReady is false. On a write error it closes and clears the first
    /// slot, lowers numberOfClients and loads the lost-connection scene, so the caller sees no
    /// exception.
    /// </summary>
    public void WriteToClientOne(string theText)
    {
        if (!socketReady)
        {
           return;
        }
        try {

            theFirstWriter.WriteLine(theText);
            theFirstWriter.Flush();
        }
        catch(Exception e)
        {
            MonoBehaviour.print("There is a problem with the client of: " + e);
            errorCatcher = e.Source;
            theFirstClient.Close();
            isClientOneThere = false;
            numberOfClients -= 1;
            theFirstClient = null;
            MonoBehaviour.print("will listen again for client");
            SceneManager.LoadScene(4);      //lost connection scene
        }
    }

    /// <summary>
    /// Mirrors WriteToClientOne for the second slot. Its error path closes and clears only
    /// theSecondClient.
    /// </summary>
    public void WriteToClientTwo(string theText)
    {
        if (!socketReady)
        {
            return;
        }
        try
        {

            theSecondWriter.WriteLine(theText);
            theSecondWriter.Flush();
        }
        catch (Exception e)
        {
            MonoBehaviour.print("There is a problem with the client of: " + e);
            errorCatcher = e.Source;
            theSecondClient.Close();
            isClientTwoThere = false;
            numberOfClients -= 1;
            theSecondClient = null;
            MonoBehaviour.print("will listen again for client");
            SceneManager.LoadScene(4);      //lost connection scene
        }
    }

    /// <summary>
    /// Returns "" in four cases: while socketReady is false, when no bytes are waiting, for any
    /// client number other than 0 or 1, or after an exception. Callers therefore cannot tell an
    /// empty line from no data.
    /// </summary>
    public String ReadFromClient(int clientNumber)
    {
        if (!socketReady)
        {
           return "";
        }

        try
        {
            if (clientNumber == 0 )
            {
                // ReadLine is called only when DataAvailable is true, so polling this method does
                // not wait on a silent client.
                if (theFirstStream.DataAvailable)
                {
                    return theFirstReader.ReadLine();
                }
                else
                {
                    return "";
                }
            }
            else if (clientNumber == 1)
            {
                if (theSecondStream.DataAvailable)
                {
                    return theSecondReader.ReadLine();
                }
                else
                {
                    return "";
                }
            } else
            {
                return "";
            }
        }
        catch(Exception e)
        {
            MonoBehaviour.print("There is a problem with the client of: " + e);
            
            SceneManager.LoadScene(4);      //lost connection scene
            return "";
        }
        
    }
    /// <summary>
    /// Closes the writer, reader and stream of one slot and then clears socketReady, which makes
    /// the later helpers return without doing anything.
    /// </summary>
    public void CloseSocket(int clientNumber)
    {
        if (!socketReady)
        {
            return;
        }
        if (clientNumber == 0)
        {
            theFirstWriter.Close();
            theFirstReader.Close();
            theFirstStream.Close();
        } else if (clientNumber == 1)
        {
            theSecondWriter.Close();
            theSecondReader.Close();
            theSecondStream.Close();
        }
        
       
        socketReady = false;
    }

    /// <summary>
    /// It returns true in every path, so each do-while loop in OnApplicationQuit runs its kill
    /// once. Every running process with that name is killed, not only the one this class started.
    /// </summary>
    bool KillProcess(String processName)
    {
        if (String.IsNullOrEmpty(processName)) return true;     // an app that failed to start has no name
        Process[] processes = Process.GetProcessesByName(processName);
        foreach (Process proc in processes)
        {
            try
            {
                proc.Kill();
            }
            catch
            {
                UnityEngine.Debug.LogError("Too weak to kill");
            }
        }
        return true;
    }
    private void OnApplicationQuit()
    {
        if (myServer != null)
        {

            MonoBehaviour.print("Stopping server");
            // "x" is sent to both clients before their streams are closed. Each write happens only
            // if socketReady is still true.
            WriteToClientOne("x");
            WriteToClientTwo("x");
            CloseSocket(0);
            CloseSocket(1);
            myServer.Stop();
            do { } while (!KillProcess(goalKeeperApplication));
            do { } while (!KillProcess(roboKeeperApplication));
        }
    }

    public void SaveSettingsToJson()
    {
        string setJson = JsonUtility.ToJson(currentSettings);
        System.IO.File.WriteAllText(settingsPath, setJson);
    }

    public void LoadSettingsFromJson()
    {
        try
        {
            // Any read or parse error is swallowed, and currentSettings then keeps the value it
            // had before.
            string dataAsJson = new StreamReader(settingsPath).ReadToEnd();
            currentSettings = JsonUtility.FromJson<Settings>(dataAsJson);
        }
        catch { }
    }

    public void LoadCSV()
    {
        try
        {
            // Row 0 is treated as a header and skipped. Each later row must have at least four
            // comma-separated columns with an integer in the fourth, or the exception ends the
            // whole load silently.
            var sr = File.ReadAllLines(filename);
            MonoBehaviour.print("the number of users readed are: " + (sr.Length - 1));
            for (int i = 1; i < sr.Length; i++)
            {
                var csvValues = sr[i].Split(',');
                var Name = csvValues[0];

                var Email = csvValues[1];
                var Mobile_Number = csvValues[2];
                var Score = int.Parse(csvValues[3]);

                // The User returned here is thrown away, so the loop only checks that each row
                // parses.
                AddNewEntry(Name, Score);
            }
        }
        catch { }
    }

    public User AddNewEntry(String name, int score)
    {
        User user = new User(name,  score);
        return user;
    }

    /// <summary>
    /// The first write of the day creates the file with a header row. Later writes append. The time
    /// is unpadded hour:minute, so 09:05 is written as "9:5". Only IOException is caught.
    /// </summary>
    public void WriteCSV(String thePlayerName, string thePlayerScore)
    {
        try
        {
            if (!File.Exists(filename))
            {
                var sr = new StreamWriter(filename, false);
                sr.WriteLine("Name,Score,Time");
                sr.WriteLine(thePlayerName + "," + thePlayerScore + "," +
                    DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString());
                sr.Close();
            }
            else
            {
                var sr = new StreamWriter(filename, true);
                sr.WriteLine(thePlayerName + "," + thePlayerScore + "," +
                    DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString());
                sr.Close();
            }
        }
        catch(System.IO.IOException e)
        {
            MonoBehaviour.print("an error with the excel " + e);
        }

    }

    public void AddUserEntry(string n, string em, string ph, int sc)
    {
        liveUserData.Add(new data(n, em, ph, sc));
    }
    /// <summary>
    /// A success stores the returned name and UserID and calls callback(true). A failure with a
    /// body fills errorMsg and calls callback(false). A failure with an empty body counts as no
    /// connection: scene 5 loads and the callback is never called.
    /// </summary>
    public IEnumerator PostUserLogin(string email, string password,Action<bool> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("email", email);
        form.AddField("password", password);
        UnityWebRequest www = UnityWebRequest.Post(urlAddressLogin, form);
        yield return www.SendWebRequest();

        if(www.result == UnityWebRequest.Result.Success)
        {


            MonoBehaviour.print(www.downloadHandler.text.Length);
            MonoBehaviour.print("logged in successfully");

            LoginData myData = JsonUtility.FromJson<LoginData>(www.downloadHandler.text);

            playerName = myData.name;
            MonoBehaviour.print("the logged in player name is: " + playerName);
            userID = myData.UserID;
            MonoBehaviour.print("the logged in User ID was received");

            callback(true);
        }
        else
        {
            MonoBehaviour.print(www.error);
            ErrorData errorResult;
            if (www.downloadHandler.text != "")
            {
                errorResult = JsonUtility.FromJson<ErrorData>(www.downloadHandler.text);
                if (errorResult != null && errorResult.errorMessages != null)
                {
                    // Each message becomes one segment, so ["a","b"] becomes "a.b".
                    errorMsg = String.Join('.', errorResult.errorMessages);
                }
            }

            if (www.downloadHandler.text == "")
            {
                MonoBehaviour.print("no internet connection");
                SceneManager.LoadScene(5);      //defualt no internet scene
                yield return null;
            }
            else
            {
                callback(false);
                yield return null;
            }
        }

    }
    /// <summary>
    /// The userID argument is sent as the bearer token. Failures split on an empty body in the same
    /// way as PostUserLogin, with scene 5 loading instead of a callback.
    /// </summary>
    public IEnumerator SubmitUserData(string userID, int activationID, int score, Action<bool> callback)
    {
        //Submit Score
        WWWForm form = new WWWForm();
        //Attach all needed information about the lead here
        form.AddField("ActivationId", activationID);
        form.AddField("score", score);

        UnityWebRequest www = UnityWebRequest.Post(urlAddressSubmit, form);
        www.SetRequestHeader("Authorization", "Bearer " + userID);
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            MonoBehaviour.print("submitted successfuly");
            callback(true);
                       
        }
        else
        {
            MonoBehaviour.print(www.error);
            if (www.downloadHandler.text == "")
            {
                MonoBehaviour.print("no internet connection");
                SceneManager.LoadScene(5);      //defualt no internet scene
                yield return null;
            }
            else
            {
                callback(false);
                yield return null;
            }
        }

        yield return null;

    }
    /// <summary>
    /// On success the list from the response replaces liveUserData before the callback runs. Any
    /// failure loads scene 5 without calling the callback.
    /// </summary>
    public IEnumerator GetAllUsers(int activationID, Action callback)
    {
        WWWForm form = new WWWForm();
        //Attach activation ID to get all players on it
        form.AddField("ActivationId", activationID);

        UnityWebRequest www = UnityWebRequest.Post(urlAddressGetAllUsers, form);
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            //no need to read data from documents this is the live data
            //get the text and save it to the live data structure

            MonoBehaviour.print("got all the data successfully");


            AllUsersData allUsersData = JsonUtility.FromJson<AllUsersData>(www.downloadHandler.text);
            liveUserData = allUsersData.users;
            MonoBehaviour.print("read and stored " + liveUserData.Count + " users");
            callback();

        }
        else
        {
            MonoBehaviour.print("failed to get all users");
            SceneManager.LoadScene(5);      //defualt no internet scene

        }
        yield return null;

    }
    /// <summary>
    /// Runs for the life of the object. It yields one frame at a time until a first client exists,
    /// then sends a heartbeat every 2 real-time seconds, which timeScale does not affect, except
    /// while the state is ScorePage.
    /// </summary>
    public IEnumerator CheckRobotConnectivity()
    {
        while (true)
        {
            if (theFirstClient != null)
            {
                while (theFirstClient != null)
                {
                    if (currentState != GameState.ScorePage)
                    {
                        try
                        {
                            // Both writes return early unless socketReady is true, which needs
                            // both slots filled. A failed write clears its own slot inside the
                            // helper, and when that is the first slot this loop ends.
                            WriteToClientOne("Checking Connectivity");

                            WriteToClientTwo("Checking Connectivity");
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError("there was an exception of " + e);
                            errorCatcher = e.Source;
                            theFirstClient.Close();
                            isClientOneThere = false;
                            theFirstClient = null;
                            SceneManager.LoadScene(4);      //lost connection scene
                        }
                    }
                    yield return new WaitForSecondsRealtime(2f);
                }
                
            }
            else
            {
                //Wait until a client is connected
                yield return null;
            }
          
        }

    }
}
