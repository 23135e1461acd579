using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using SimpleFileBrowser;
using SFB;


/// <summary>
/// Each scene's manager sets this in Start, so shared code can tell which page is active.
/// </summary>
public enum GameState
{
    IdlePage,
    RegistrationPage,
    GameInProgressPage,
    ScorePage
}


//This enum is to denote the type of keyboard available in the game
public enum KeyboardState
{
    arabicKeyboard,
    englishsmallKeyboard,
    englishCapitalKeyboard,
    numbersKeyboard
}
