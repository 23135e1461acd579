/*
 * Runs the login screen. Start sets the registration state, hides the error label and grows the
 * login button from zero scale. Update polls the shared keyboard every frame so it slides in once
 * an input field is assigned to it, and HideKeyboard slides it back out and clears that field.
 * SubmitInformation sends the credentials through GameInstance.PostUserLogin. On success it stores
 * them, writes "S" to both clients and loads scene 2; on failure it shows GameInstance.errorMsg
 * and fades it out. The isShown flag keeps the show and hide paths from running twice.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RegisterationManager : MonoBehaviour
{
    // instance for the registration script
    public static RegisterationManager instance { get; private set; }

    [SerializeField]
    private GameObject invalidEmailObject;
    [Header("Input fields: ")]
    //Email
    [SerializeField]
    private TMP_InputField emailInputField;
    //password
    [SerializeField]
    private TMP_InputField passwordInputField;

    //login button
    [SerializeField]
    private GameObject loginButton;

    //The keyboard related information and operations
    [Header("Keyboard related information")]
    [SerializeField]
    private GameObject theKeyboardObj;
    [SerializeField]
    private Keyboard theKeyboard;
    [SerializeField]
    private bool isShown;
    /// <summary>
    /// Set only by a failed login and never cleared in this class, so every later HideKeyboard
    /// re-activates the error label.
    /// </summary>
    private bool isInvalidShown;

    [Header("Information Submitted")]
    [SerializeField]
    private string email;
    [SerializeField]
    private string password;

    public Button showingPassword;
    public Sprite show;
    public Sprite notShow;

    public bool isPasswordShown;

    //=============================Functions=============================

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
    void Start()
    {
        //Changing the gamestate
        GameInstance.instance.currentState = GameState.RegistrationPage;

        //Hiding the invlaid email object intially
        loginButton.transform.localScale = Vector3.zero;
        invalidEmailObject.SetActive(false);

        TweenLogin();
    }

    void Update()
    {
        ShowingKeyboard();
    }

    public void SubmitInformation()
    {
        // If either field is empty, nothing happens and no message is shown.
        if (emailInputField.text != "" && passwordInputField.text != "")
        {
            // The button stays disabled while the request is pending, which blocks repeat
            // submissions, and both callback branches turn it back on.
            loginButton.GetComponent<Button>().interactable = false;
            print("I am trying to submit");
            StartCoroutine(GameInstance.instance.PostUserLogin(emailInputField.text, passwordInputField.text, (isSuccess) =>
            {
                if (isSuccess)
                {
                    loginButton.GetComponent<Button>().interactable = true;
                    GameInstance.instance.email = emailInputField.text;
                    GameInstance.instance.password = passwordInputField.text;
                    // Both clients get the same "S" message before scene 2 loads.
                    GameInstance.instance.WriteToClientOne("S");
                    GameInstance.instance.WriteToClientTwo("S");
                    print("********************** Told the client to start **********************");
                    SceneManager.LoadScene(2);
                }
                else
                {
                    loginButton.GetComponent<Button>().interactable = true;
                    // Alpha is reset to 1 because an earlier failure faded the canvas group to 0.
                    // The label then waits 2 seconds and fades over 1 second.
                    invalidEmailObject.GetComponent<CanvasGroup>().alpha = 1;
                    print("Wrong email");
                    invalidEmailObject.SetActive(true);
                    invalidEmailObject.GetComponent<TextMeshProUGUI>().text = GameInstance.instance.errorMsg;
                    isInvalidShown = true;
                    LeanTween.alphaCanvas(invalidEmailObject.GetComponent<CanvasGroup>(), 0, 1f).setEaseInCirc().setDelay(2);
                }
            }));
        }
    }

    private void ShowingKeyboard()
    {
        // If a tween is already running, isShown stays false and the slide is tried again on the
        // next frame, because Update calls this every frame.
        if (theKeyboard.GetInputField() != null && isShown == false)
        {
            loginButton.transform.localScale = Vector3.zero;
            loginButton.SetActive(false);
            invalidEmailObject.SetActive(false);
            if (!LeanTween.isTweening(theKeyboardObj))
            {
                // -626 is the local Y used when showing the keyboard; HideKeyboard moves it to
                // -1275.
                LeanTween.moveLocalY(theKeyboardObj, -626f, 0.5f).setEaseInOutSine();
                isShown = true;
            }
        }
    }

    public void HideKeyboard()
    {
        if (isShown == true && !LeanTween.isTweening(theKeyboardObj))
        {
            // The login button is re-activated only once the slide-out finishes, while TweenLogin
            // below starts scaling it straight away.
            LeanTween.moveLocalY(theKeyboardObj, -1275, 0.5f).setEaseInOutSine().setOnComplete(() =>
            {
                loginButton.SetActive(true);
            });
            isShown = false;
            TweenLogin();
            if (isInvalidShown)
            {
                invalidEmailObject.SetActive(true);
            }
            else
            {
                invalidEmailObject.SetActive(false);
            }
            // Clearing the field makes ShowingKeyboard's condition false, so the keyboard does not
            // slide straight back in on the next frame.
            theKeyboard.SetInputField(null);
        }
    }

    private void TweenLogin()
    {
        LeanTween.scale(loginButton, Vector3.one, 0.7f).setEaseInOutSine();
    }

    private bool IsValidEmail(string EmailToCheck)
    {
        try
        {
            // The MailAddress constructor throws on malformed input, so any exception counts as
            // invalid.
            var mailAddress = new System.Net.Mail.MailAddress(EmailToCheck);
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }
    public void TogglePassword()
    {
        if (!isPasswordShown)
        {
            isPasswordShown = true;
            passwordInputField.contentType = TMP_InputField.ContentType.Standard;
            showingPassword.image.sprite = notShow;
            // Re-assigning the same text and forcing a label update makes the field redraw under
            // its new content type.
            passwordInputField.text = passwordInputField.text;
            passwordInputField.ForceLabelUpdate();
        }
        else
        {
            isPasswordShown = false;
            passwordInputField.contentType = TMP_InputField.ContentType.Password;
            showingPassword.image.sprite = show;

            passwordInputField.text = passwordInputField.text;
            passwordInputField.ForceLabelUpdate();

        }

    }
}
