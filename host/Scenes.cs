// The host example's scenes, in place of Unity's scene files: each scene's objects, with the fields that its
// scripts use set as the editor would set them.
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    // 0 idle, 1 registration, 2 game, 3 score, 4 lost connection, 5 no internet
    public static void Build(int index)
    {
        switch (index)
        {
            case 0:
                Idle();
                break;
            case 1:
                Registration();
                break;
            case 2:
                GameplayManager game = Add<GameplayManager>("GameplayManager");
                // Fields that the scripts may keep private go through Set, which uses reflection;
                // continueText is written directly, so it is reachable from here.
                Set(game, "timerSlider", Add<Slider>("TimerSlider"));
                game.continueText = Text("ContinueText", "Stop Robot");
                break;
            case 3:
                ScoreManager score = Add<ScoreManager>("ScoreManager");
                Set(score, "scoreText", Text("Score"));
                // The highest-score banner is a bare object with no text component, made inactive
                // here so the score script starts with it hidden.
                GameObject banner = Child("HighestScore", null);
                banner.SetActive(false);
                Set(score, "highestScoreText", banner);
                Set(score, "insideNameText", Text("PlayerName"));
                Set(score, "insideScoreText", Text("PlayerScore"));
                break;
            default:
                Add<ErrorManager>("ErrorManager");
                // Any index above 3 or below 0 reaches this case: 4 gives the lost-connection
                // message, and every other value, 5 included, gives the no-internet one.
                Text("Message", index == 4 ? "The connection to the robot was lost" : "No internet connection");
                break;
        }
    }

    static void Idle()
    {
        new GameObject("GameInstance").AddComponent<GameInstance>();
        IdleManager idle = Add<IdleManager>("IdleManager");
        GameObject board = new GameObject("Leaderboard");
        // Ten rows, Row1 to Row10, each hold three texts named by column and row number, so row 3
        // holds Rank3, Name3 and Score3; rows are added in order, so the board's child at index i
        // is row i + 1.
        for (int i = 1; i <= 10; i++)
        {
            GameObject row = Child("Row" + i, board);
            foreach (string column in new[] { "Rank", "Name", "Score" })
            {
                Add<TextMeshProUGUI>(column + i, row);
            }
        }
        Set(idle, "leaderboarTitle", Text("LeaderboardTitle", "Leaderboard"));
        Set(idle, "leaderboardParent", board);
        Set(idle, "startUI", Add<TextMeshProUGUI>("StartText").gameObject);
    }

    static void Registration()
    {
        RegisterationManager registration = Add<RegisterationManager>("RegisterationManager");
        GameObject invalid = Add<TextMeshProUGUI>("InvalidEmail").gameObject;
        invalid.AddComponent<CanvasGroup>();
        TMP_InputField password = Add<TMP_InputField>("Password");
        // Password content makes the field print asterisks instead of its text whenever the text
        // changes.
        password.contentType = TMP_InputField.ContentType.Password;
        Keyboard keyboard = Add<Keyboard>("Keyboard");
        Set(registration, "invalidEmailObject", invalid);
        Set(registration, "emailInputField", Add<TMP_InputField>("Email"));
        Set(registration, "passwordInputField", password);
        Set(registration, "loginButton", Add<Button>("Login").gameObject);
        Set(registration, "theKeyboardObj", keyboard.gameObject);
        Set(registration, "theKeyboard", keyboard);
        registration.showingPassword = Add<Button>("ShowPassword");
        // The button's image is a new Image on the button's own object, and show and notShow are
        // blank sprites.
        registration.showingPassword.image = registration.showingPassword.gameObject.AddComponent<Image>();
        registration.show = new Sprite();
        registration.notShow = new Sprite();

        // Both languages, so the language buttons show; the keys are named by their letters
        Set(keyboard, "IncludeArabicKeyboard", true);
        List<GameObject> languageButtons = new List<GameObject> { Child("ArabicButton", null), Child("EnglishButton", null) };
        languageButtons.ForEach(button => button.SetActive(false));
        Set(keyboard, "languageButtons", languageButtons);
        // layouts and keys are parallel: entry i of keys lists the keys of layout i, and each
        // layout name must match a GameObject field of the keyboard, since Set looks the field up
        // by that string.
        string[] layouts = { "arabic", "englishSmall", "englishCapital", "numbers" };
        string[] keys = { "ابتثجحخدذرزسشصضطظعغفقكلمنهوي", "abcdefghijklmnopqrstuvwxyz@.", "ABCDEFGHIJKLMNOPQRSTUVWXYZ", "0123456789" };
        for (int i = 0; i < layouts.Length; i++)
        {
            GameObject layout = Child(layouts[i], keyboard.gameObject);
            // Only the layout whose index equals the numeric value of
            // KeyboardState.englishsmallKeyboard starts active, so this relies on that enum
            // listing its states in the order of layouts.
            layout.SetActive(i == (int)KeyboardState.englishsmallKeyboard);
            Set(keyboard, layouts[i], layout);
            foreach (char key in keys[i])
            {
                Add<KeyboardKey>(key.ToString(), layout);
            }
        }
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        // A null parent leaves the object at the root, because the conditional hands SetParent
        // null; Engine.Load destroys only root objects, and their children go with them.
        child.transform.SetParent(parent?.transform);
        return child;
    }

    static T Add<T>(string name, GameObject parent = null) where T : Component => Child(name, parent).AddComponent<T>();

    static TextMeshProUGUI Text(string name, string text = null)
    {
        // When no text is given, the text is set to null, and nothing prints because the text
        // starts out null.
        TextMeshProUGUI shown = Add<TextMeshProUGUI>(name);
        shown.text = text;
        return shown;
    }

    static void Set(Component target, string field, object value)
    {
        // Instance fields of any visibility are found by name; if the type does not declare that
        // name, GetField returns null and the SetValue call then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
