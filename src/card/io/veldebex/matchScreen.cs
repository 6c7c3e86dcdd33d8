/*
 * Runs the pre-match screen, from connecting to an opponent through to handing control to the game
 * screen. Awake sets placeholder labels and asks the Launcher on `launch` to connect. OnEnable
 * fills in the player's level and name, and downloads their picture only when a Facebook id is
 * stored. When updatePlayerName is called, it shows both names and starts loading the opponent's
 * picture. That coroutine always ends by starting startGame, which shows the point screen and then
 * calls dealCard on mainGame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace card.io.veldebex
{
    public class matchScreen : MonoBehaviour
    {
        public  GameObject launch;
        public  GameObject gameScreen;
        public  Text player1Text;
        public  Text player2Text;
        public  Text levelText;
        public  GameObject connectingOverlay;

        [SerializeField]
        private Text playerName;

        [SerializeField]
        private Image profilePic;

        [SerializeField]
        private Image player1CardImg;

        [SerializeField]
        private Image player2CardImg;

        [SerializeField]
        private Image userProfilePic;

        [SerializeField]
        private Image oppProfilePic;

        [SerializeField]
        private GameObject pointScreen;

        [SerializeField]
        private Button profileBtn;

        public Text infoText;

        // Use this for initialization
        void Start()
        {
            // pointPage reads these values when it is enabled: ioMan 1 is worth 50 and coinLeft is
            // 51, so it shows a total of 101, the same value OnEnable stores under "points".
            PlayerPrefs.SetFloat("coinLeft", 51f);
            PlayerPrefs.SetFloat("ioMan", 1f);
        }

        // Update is called once per frame
        void Update()
        {

        }

        void OnEnable()
        {
            levelText.text = "Level " + PlayerPrefs.GetFloat("currentLevel");
            playerName.text = PlayerPrefs.GetString("displayName");
            // The "noId" default means a missing key counts as not logged in, which disables the
            // profile button.
            if (PlayerPrefs.GetString("fb_id", "noId") != "noId"){
                StartCoroutine(getFBPicture(PlayerPrefs.GetString("picUrl")));
            }
            else{
                profileBtn.interactable = false;
            }
            // The download started above yields on WWW before it can reach SetActive(true), so
            // hiding the picture here cannot undo a successful load in the same frame.
            profilePic.gameObject.SetActive(false);
			PlayerPrefs.SetFloat ("points", 101f);
        }

        void Awake()
        {
            player1Text.text = "connecting";
            player2Text.text = "Searching";
            // Awake runs before OnEnable and Start, so the connection starts before any
            // PlayerPrefs values are read or written here.
            launch.GetComponent<Launcher>().Connect(gameObject);
        }

        public IEnumerator getFBPicture(string url)
        {

            WWW www = new WWW(url);
            yield return www;
            // On error the images keep their previous sprites, and the request is disposed either
            // way.
            if (www.isDone && www.error == null)
            {
                Debug.Log("waiting" + www.bytesDownloaded);
                Texture2D texture = www.texture;
                // The rect covers the whole texture and the default Vector2 pivot is the
                // bottom-left corner; the one sprite is reused for both player images.
                profilePic.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2());
                profilePic.gameObject.SetActive(true);
                player1CardImg.sprite = profilePic.sprite;
                userProfilePic.sprite = profilePic.sprite;
            }
            www.Dispose();
        }

        public IEnumerator oppGetFBPicture(string url )
        {
            // "noUrl" skips the download but still falls through to starting the game.
            if (url != "noUrl")
            {
                WWW www = new WWW(url);
                Debug.Log(url);
                infoText.text = url + "";
                yield return www;
                if (www.isDone && www.error == null)
                {
                    Debug.Log("waiting" + www.bytesDownloaded);
                    Texture2D texture = www.texture;
                    player2CardImg.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2());
                    // Two separate sprites are created from the same texture for the opponent's
                    // card and profile image.
                    oppProfilePic.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2());
                }
                www.Dispose();
            }

            // The game starts whether the picture loaded, failed or was skipped.
            StartCoroutine(startGame());

        }

        //to assign the name for both the players
        public void updatePlayerName(string player1Name, string player2Name, string url)
        {
            player1Text.text = player1Name;
            player2Text.text = player2Name;
            // The overlay stays up until both names are known.
            connectingOverlay.SetActive(false);
            StartCoroutine(oppGetFBPicture(url));

        }

        IEnumerator startGame()
        {
            // The whole sequence takes 8 seconds: 3 before the point screen appears and 5 while it
            // is shown.
            yield return new WaitForSeconds(3f);
            pointScreen.SetActive(true);
            yield return new WaitForSeconds(5f);
            pointScreen.SetActive(false);
            this.gameObject.SetActive(false);
            // No yield follows the deactivation, so this call still runs in the same step.
            gameScreen.GetComponent<mainGame>().dealCard();
        }
    }
}
