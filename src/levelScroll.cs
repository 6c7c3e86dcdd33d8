/*
 * Runs the level picker: dragging the strip sideways picks a level from its position, shrinks the
 * other level images by distance, and on release snaps onto the chosen level. alignLevels is the
 * shared step, called at start and on every drag, and it stores currentLevel and currentRound in
 * PlayerPrefs. The class also shows the signed-in player's name and picture and can share an
 * invite before opening the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
public class levelScroll : MonoBehaviour
{
    /// <summary>
    /// Gap between strip and pointer, set on press so the grab point stays under the finger while
    /// dragging.
    /// </summary>
    private Vector3 offset;

    [SerializeField]
    private Image level3;
    [SerializeField]
    private Image level4;
    [SerializeField]
    private Image level5;
    [SerializeField]
    private Image level6;
    [SerializeField]
    private Image level7;
    [SerializeField]
    private Image level8;
    [SerializeField]
    private Image level9;
    [SerializeField]
    private Image frame;
     [SerializeField]
    private Text playerName;
    [SerializeField]
    private Image profilePic;
    [SerializeField]
    private Button profileBtn;
    public float levelNumber=3;
    private float scaleVal=1;
    void Start()
    {    
        alignLevels();

        playerName.text = PlayerPrefs.GetString("displayName");

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnEnable()
    {
        // Both sign-in paths store fb_id, so the "noId" default means nobody signed in and the
        // profile is hidden.
        if(PlayerPrefs.GetString("fb_id", "noId")!="noId"){
            StartCoroutine(getFBPicture(PlayerPrefs.GetString("picUrl")));
        }
        else{
            profileBtn.gameObject.SetActive(false);
            profilePic.gameObject.SetActive(false);
        }
    }

    public IEnumerator getFBPicture(string url)
    {
        var www = new WWW(url);
        yield return www;
        if (www.isDone && www.error == null)
        {
            Debug.Log("waiting" + www.bytesDownloaded);
            Texture2D texture = www.texture;
            // The sprite covers the whole texture, with its pivot at the bottom-left from new
            // Vector2().
            profilePic.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2());
             profilePic.gameObject.SetActive(true);
        }
        www.Dispose();

    }
    public void OnPointerDown()
    {
        frame.gameObject.SetActive(false);
        offset = this.gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, 0, 0));
    }

    public void OnPointerDrag()
    {


        var mouseLocation = new Vector3(Input.mousePosition.x, 0, 0);
        var targetPosition = Camera.main.ScreenToWorldPoint(mouseLocation) + offset;
        // Only x follows the pointer, clamped to -4..0 (integer division -200 / 50 gives -4); y is
        // pinned to 0.
        transform.position = new Vector3(Mathf.Clamp(targetPosition.x, -200 / 50, 0), 0, targetPosition.z);

        alignLevels();
    }

    /// <summary>
    /// Picks the level from local x in bands about 40 wide, 3 at the right end to 9 past -200: x =
    /// -70 gives level 5. Each pick resets the round to 1.
    /// </summary>
    private void alignLevels()
    {
        float levelPosition = transform.localPosition.x;

        if (levelPosition > -20)
        {
            levelNumber = 3;
         }
        else if (levelPosition < -20 && levelPosition >= -60)
        {
            levelNumber = 4;
        }

        else if (levelPosition < -60 && levelPosition >= -80)
        {
            levelNumber = 5;
         
        }

        else if (levelPosition < -80 && levelPosition >= -120)
        {
            levelNumber = 6;
          
        }

        else if (levelPosition < -120 && levelPosition >= -160)
        {
            levelNumber = 7;
            
        }
        else if (levelPosition < -160 && levelPosition >= -200)
        {
            levelNumber = 8;
          
        }
         else if (levelPosition < -200 )
        {
            levelNumber = 9;
        }

        PlayerPrefs.SetFloat("currentLevel", levelNumber);
        PlayerPrefs.SetFloat("currentRound", 1);
        scaleVal = 1;
        // Each step away is 0.166 smaller: for level 5, level4 is 0.834 and level3 0.668, while
        // level6 is 0.834 down to level9 at 0.336.
        for (var i = levelNumber - 1; i >=3 ; i--)
        {
            Transform gettingSmaller = transform.Find("level" + i);
            scaleVal -= 0.166f;
            

            gettingSmaller.DOScale(new Vector3(scaleVal, scaleVal), 0.2f);

        }
         scaleVal = 1;
        for (var i = levelNumber + 1; i <= 9; i++)
        {
            Transform gettingSmaller = transform.Find("level" + i);
            scaleVal-=0.166f;
            gettingSmaller.DOScale(new Vector3(scaleVal, scaleVal), 0.2f);
        }

        Transform moveToFrontLevel = transform.Find("level" + levelNumber);
        // As the last sibling, the chosen level is drawn above its neighbours.
        moveToFrontLevel.SetSiblingIndex(this.transform.childCount - 1);
        moveToFrontLevel.localScale = new Vector3(1.0f, 1.0f, 1.0f);
    }
    public void OnPointRelease()
    {
        // Snaps to 40 units per level: level 5 rests at -80.
        transform.DOLocalMoveX(-40 * (levelNumber - 3), 0.2f, true);

        Transform moveToFrontLevel = transform.Find("level" + levelNumber);
        moveToFrontLevel.SetSiblingIndex(this.transform.childCount - 1);
        moveToFrontLevel.DOScale(new Vector3(1, 1, 1), 0.2f);
        frame.gameObject.SetActive(true);


    }

    public void openScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
    public void inviteFriend(){
        // Integer bounds give an integer, so the room name has no decimal point; the text puts the
        // one-digit level (3 to 9) straight after it, which is how the handler in loginPage splits
        // them.
        float ranVal =Random.Range(0,10000);
        PlayerPrefs.SetString("personalGame","room"+ranVal);
        var content="https://invite-link.example/?link=https://invite-link.example/room"+ranVal+PlayerPrefs.GetFloat("currentLevel", 3)+"&apn=com.obsaren.io.game&afl=https://invite-site.example";
        new NativeShare()
                    .SetSubject("IO Card Game").SetTitle("IO Card Game Invite").SetText(content)
                    .Share();
        openScene("mainGame");
    }
}
