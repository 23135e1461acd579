// Stand-in for Unity's UI, TextMeshPro and LeanTween, not those packages: the console is the screen, so a
// text prints "object: text" when it changes, and every tween ends at once.
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Slider : Component
    {
        public float value;
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Button : Component
    {
        public bool interactable = true;
        public Image image;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        string shown;

        public string text
        {
            get => shown;
            set
            {
                if (value != shown)
                {
                    shown = value;
                    Debug.Log(gameObject.name + ": " + value);
                }
            }
        }
    }

    public class TMP_InputField : Component
    {
        public enum ContentType { Standard, Password }

        string value = "";
        public ContentType contentType;
        public int characterLimit;

        public string text
        {
            get => value;
            set
            {
                string kept = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
                if (kept != this.value)
                {
                    this.value = kept;
                    ForceLabelUpdate();
                }
            }
        }

        public void ForceLabelUpdate()
        {
            Debug.Log(gameObject.name + ": " + (contentType == ContentType.Password ? new string('*', value.Length) : value));
        }
    }
}

public class LTDescr
{
    public LTDescr setEaseInOutSine() => this;

    public LTDescr setEaseInCirc() => this;

    public LTDescr setLoopPingPong() => this;

    public LTDescr setDelay(float delay) => this;

    public LTDescr setOnComplete(Action onComplete)
    {
        onComplete();
        return this;
    }
}

public static class LeanTween
{
    /// <summary>
    /// Always false here, since each tween ends within its own call; LeanTween reports true while a
    /// tween is running.
    /// </summary>
    public static bool isTweening(GameObject gameObject) => false;

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        gameObject.transform.localScale = to;
        return new LTDescr();
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        gameObject.transform.localPosition.y = to;
        return new LTDescr();
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        canvasGroup.alpha = to;
        return new LTDescr();
    }
}

// The file browsers that the scripts name in `using` only; nothing of them is called
namespace SFB
{
    class Unused
    {
    }
}

namespace SimpleFileBrowser
{
    class Unused
    {
    }
}
