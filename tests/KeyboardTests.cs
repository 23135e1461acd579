/*
 * Drives the on-screen keyboard on the registration page by tapping key objects by name, checking
 * that letters reach the focused field, that the numbers-only and letters-only filters drop keys,
 * and that layout switches and the character limit hold.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class KeyboardTests
{
    /// <summary>
    /// A key is tapped through its object's name, so a key on a hidden layout is not found and
    /// types nothing.
    /// </summary>
    static void Keys(params string[] keys)
    {
        foreach (string key in keys)
        {
            Program.Tap(key + " WriteLetter");
        }
    }

    [Fact]
    public void KeysWriteIntoTheFocusedFieldThroughTheFiltersAndLayouts()
    {
        using Kiosk kiosk = new Kiosk();
        kiosk.OpenRegistration();
        Assert.NotNull(GameObject.Find("ArabicButton"));
        TMP_InputField email = Kiosk.Find<TMP_InputField>("Email");
        Program.Tap("Keyboard SetInputField Email");
        Keys("a", "@");
        Assert.Equal("a@", email.text);

        // Under numbers only, b is dropped, and 7 is typed only after switching to layout 3, which
        // hides englishSmall.
        Program.Tap("Keyboard EnableAcceptNumbersOnly");
        Keys("b");
        Program.Tap("Keyboard SwitchToKeyboard 3");
        // The frame between a layout switch and the next key lets the newly shown keys start
        // before they are tapped.
        Engine.Frame();
        Assert.Null(GameObject.Find("englishSmall"));
        Keys("7");
        Assert.Equal("a@7", email.text);

        Program.Tap("Keyboard DisableAcceptNumbersOnly");
        Program.Tap("Keyboard EnableAcceptAlphabitsOnly");
        Keys("8");
        Program.Tap("Keyboard ReturnToPreviousLayout");
        Engine.Frame();
        // With a limit of five, a@7 plus two c's fills the field and the third c is dropped.
        Program.Tap("Keyboard SetCharactersLimit 5");
        Keys("c", "c", "c");
        Assert.Equal("a@7cc", email.text);
        Program.Tap("Keyboard SetCharactersLimit 255");
        // Even with the limit at 255 the field stops at 15 characters: of twelve d's only ten
        // follow a@7cc.
        Keys("d", "d", "d", "d", "d", "d", "d", "d", "d", "d", "d", "d");
        Assert.Equal("a@7ccdddddddddd", email.text);
        Program.Tap("Keyboard BackSpace");
        Assert.Equal("a@7ccddddddddd", email.text);
    }
}
