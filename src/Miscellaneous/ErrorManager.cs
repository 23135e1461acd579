/*
 * Keeps one ErrorManager by destroying later duplicates in Awake, and offers Restart, which loads
 * the scene at build index 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ErrorManager : MonoBehaviour
{

    public static ErrorManager instance { get; private set; }   // singleton instance  

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    public void Restart()
    {
        SceneManager.LoadScene(0);
    }
}
