/*
 * Fills the profile panel each time it opens. It starts loading the picture from picUrl, sets the
 * name with "Guest" as the default, and slides the panel in from x -330. It reads the stats as
 * PlayerPrefs strings and parses the played and won counts to compute win percentages.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public class profilePage : MonoBehaviour
{
    [SerializeField]
    private Image profilePic;

    [SerializeField]
    private Text profileNameText;

    [SerializeField]
    private Text pointText;

    [SerializeField]
    private Text gamePlayedText;

    [SerializeField]
    private Text winPercGameText;

    [SerializeField]
    private Text winPercRoundText;

    [SerializeField]
    private Text goldNo;

    [SerializeField]
    private Text silverNo;

    [SerializeField]
    private Text bronzeNo;

    [SerializeField]
    private GameObject server;


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        // The download runs alongside the slide-in, so the picture can appear after the panel is
        // already visible.
        StartCoroutine(getFBPicture(PlayerPrefs.GetString("picUrl")));
        profileNameText.text = PlayerPrefs.GetString("displayName", "Guest");
        // Resetting the position on every enable makes the 0.5-second OutBack slide replay each
        // time the panel opens.
        transform.localPosition = new Vector3(-330, 0, 0);
        transform.DOLocalMoveX(0, .5f, true).SetEase(Ease.OutBack);

        pointText.text = "points - " + PlayerPrefs.GetString("score");
        gamePlayedText.text = "Games Played - " + PlayerPrefs.GetString("gamePlayed");
        float gameWinPercent = 0;
        // Without this guard, 0 games played would divide by zero; with it, the label shows 0.0%.
        if (float.Parse(PlayerPrefs.GetString("gamePlayed")) != 0)
        {
            // For example, 3 games won out of 8 played gives 3 / 8 * 100 = 37.5, shown with one
            // decimal place by "N1".
            gameWinPercent = float.Parse(PlayerPrefs.GetString("gameWon")) / float.Parse(PlayerPrefs.GetString("gamePlayed")) * 100;
        }
        winPercGameText.text = "Win Percentage in Game - " + gameWinPercent.ToString("N1") + "%";
        float roundWinPercent = 0;
        // The round percentage follows the same rule with roundWon and roundPlayed, falling back
        // to 0 when no rounds have been played.
        if (float.Parse(PlayerPrefs.GetString("roundPlayed")) != 0)
        {
            roundWinPercent = float.Parse(PlayerPrefs.GetString("roundWon")) / float.Parse(PlayerPrefs.GetString("roundPlayed")) * 100;
        }
        winPercRoundText.text = "Win Percentage in Round - " + roundWinPercent.ToString("N1") + "%";
        goldNo.text = PlayerPrefs.GetString("gold");
        silverNo.text = PlayerPrefs.GetString("silver");
        bronzeNo.text = PlayerPrefs.GetString("bronze");
    }

    public IEnumerator getFBPicture(string url)
    {

        WWW www = new WWW(url);
        yield return www;
        // On failure the image keeps its previous sprite and visibility, and the request is
        // disposed either way.
        if (www.isDone && www.error == null)
        {
            Debug.Log("waiting" + www.bytesDownloaded);
            // The sprite is built from the downloaded texture.
            Texture2D texture = www.texture;
            profilePic.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2());
            profilePic.gameObject.SetActive(true);
        }
        www.Dispose();
    }
}
