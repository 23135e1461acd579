/*
 * Makes a key whose text is its GameObject's name, shown on an optional label and passed to the
 * first Keyboard found in the scene when WriteLetter is invoked.
 */
using UnityEngine;
using TMPro;

public class KeyboardKey : MonoBehaviour
{
    private string letter;
    private Keyboard keyboard;


    [SerializeField]
    private TextMeshProUGUI label;

    // Start is called before the first frame update
    void Start()
    {
        keyboard = FindObjectOfType<Keyboard>();

        letter = this.gameObject.name;
        if (label != null)
        {
            label.text = letter;
        }
    }

    public void WriteLetter()
    {
        keyboard.WriteLetter(letter);
    }
}
