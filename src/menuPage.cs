/*
 * Handles the main menu's buttons: a sound toggle that mutes or restores global audio, scene loads
 * for the lobby and login page, and a leaderboard button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class menuPage : MonoBehaviour
{
    [SerializeField]
    private Button soundBtn;

    [SerializeField]
    private Text soundText;

    [SerializeField]
    private GameObject loginPop;

    [SerializeField]
    private GameObject leaderBoard;

    /// <summary>
    /// Starts true, so the first toggle mutes the sound.
    /// </summary>
    bool soundOn = true;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    public void changeSoundStatus()
    {
        if (soundOn)
        {
            soundOn = false;
            soundText.text = "Sound - OFF";
            // AudioListener.volume is global, so this mutes every audio source in every scene, not
            // just the menu.
            AudioListener.volume = 0f;
        }
        else
        {
            soundOn = true;
            soundText.text = "Sound - ON";
            AudioListener.volume = 1f;
        }
    }

    public void gotoLobby()
    {
        SceneManager.LoadScene("levelSelectPage");
    }

    public void openLeaderBoard()
    {
        print(PlayerPrefs.GetString("fb_id"));
        // A missing id reads as "0", so only players with a stored Facebook id reach the
        // leaderboard; everyone else gets the login popup.
        if (PlayerPrefs.GetString("fb_id", "0") == "0")
        {
            loginPop.SetActive(true);
        }
        else
        {
            leaderBoard.SetActive(true);
        }
    }

    public void openLoginPage()
    {
        SceneManager.LoadScene("loginPage");
    }
 }
