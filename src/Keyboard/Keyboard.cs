/*
 * Runs an on-screen keyboard that appends key text to a TextMeshPro input field and swaps between
 * four layout objects. Keys call WriteLetter, which filters input by the numbers-only or
 * letters-only flag before appending. Start picks the starting layout from the language options.
 * SwitchToKeyboard hides every layout, shows the requested one and records the old state, so
 * ReturnToPreviousLayout can go back one step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class Keyboard : MonoBehaviour
{
    [Header("Customization Options")]
    [SerializeField]
    TMP_InputField textField;
    /// <summary>
    /// previousState is the layout ReturnToPreviousLayout goes back to. Both states start on the
    /// small English layout.
    /// </summary>
    KeyboardState currentState = KeyboardState.englishsmallKeyboard;
    KeyboardState previousState = KeyboardState.englishsmallKeyboard;

    [SerializeField]
    bool IncludeEnglishKeyboard = true;
    [SerializeField]
    bool IncludeArabicKeyboard=false;

    [Header("Required References")]
    [SerializeField]
    List<GameObject> languageButtons;

    [SerializeField]
    GameObject arabic;
    [SerializeField]
    GameObject englishSmall;
    [SerializeField]
    GameObject englishCapital;
    [SerializeField]
    GameObject numbers;


    GameObject previousLayout, currentLayout;

    bool acceptNumbersOnly, acceptAlphabitsOnly;

    private int charactersLimit = 255;
    private int charactersCount;
    void Start()
    {
        // With both languages on, the language buttons are shown. With only Arabic on, the English
        // layout is swapped out. With neither on, or only English, the scene's starting layout is
        // left as it is.
        if(IncludeArabicKeyboard && IncludeEnglishKeyboard)
        {
            foreach(GameObject button in languageButtons)
            {
                button.SetActive(true);
            }

        }
        else if (IncludeArabicKeyboard)
        {
            // Switch to Arabic Keyboard only
            englishSmall.SetActive(false);
            arabic.SetActive(true);
            // Both states are set here so that returning to the previous layout stays on Arabic.
            currentState = KeyboardState.arabicKeyboard;
            previousState = KeyboardState.arabicKeyboard;

        }
    }

    public void WriteLetter(string letter)
    {
        // Numbers-only wins when both flags are set. Every character must pass, so "12" is
        // appended but "1a" is dropped whole. An empty string passes and appends nothing.
        if (acceptNumbersOnly)
        {
            var isNumeric = letter.All(char.IsDigit);
            if (isNumeric)
            {
                textField.text += letter;
            }
        }
        else if (acceptAlphabitsOnly)
        {
            bool isAlpha = letter.All(char.IsLetter);
            // Only this branch checks charactersLimit. With the limit at 255 and 255 characters
            // already in the field, the letter is dropped.
            if (isAlpha && charactersCount < charactersLimit)
            {
                textField.text += letter;
            }
        }
        else
        {
            textField.text += letter;
        }

        // The count is read back from the field after every write, so text removed by BackSpace is
        // counted again on the next write.
        charactersCount = textField.text.Length;

    }

    public void EnableAcceptNumbersOnly()
    {
        acceptNumbersOnly = true;
    }

    public void DisableAcceptNumbersOnly()
    {
        acceptNumbersOnly = false;
    }

    public void EnableAcceptAlphabitsOnly()
    {
        acceptAlphabitsOnly = true;
        // This sets the input field's own limit, separately from charactersLimit.
        textField.characterLimit = 15;
    }

    public void DisableAcceptAlphabitsOnly()
    {
        acceptAlphabitsOnly = false;
    }

    public void SetCharactersLimit( int countLimit)
    {
        charactersLimit = countLimit;
    }
    public void BackSpace()
    {
        // The guard matters because Remove(-1) on an empty string would throw.
        if (textField.text.Length > 0)
        {
            textField.text = textField.text.Remove(textField.text.Length - 1);
        }

    }

    public void SetInputField(TMP_InputField field)
    {
        textField = field;
    }

    public TMP_InputField GetInputField() { return textField; }

    public void ReturnToPreviousLayout()
    {
        // SwitchToKeyboard stores the current state as previous, so calling this repeatedly
        // toggles between the last two layouts.
        SwitchToKeyboard((int)previousState);
    }

    public void SwitchToKeyboard(int newStateID)
    {
        // The cast does not check the ID. An unknown value falls to default and leaves every
        // layout hidden, but both states are still updated.
        KeyboardState newState = (KeyboardState)newStateID;
        // Disable all keyboard layouts
        arabic.SetActive(false);
        englishSmall.SetActive(false);
        englishCapital.SetActive(false);
        numbers.SetActive(false);

        // previous must be saved before current is overwritten, or both would hold the new state.
        previousState = currentState;
        currentState = newState;
        switch (newState)
        {
            case KeyboardState.arabicKeyboard:
                arabic.SetActive(true);
                break;
            case KeyboardState.englishCapitalKeyboard:
                englishCapital.SetActive(true);
                break;
            case KeyboardState.englishsmallKeyboard:
                englishSmall.SetActive(true);
                break;
            case KeyboardState.numbersKeyboard:
                numbers.SetActive(true);
                break;
            default:
                break;
        }
    }
}
