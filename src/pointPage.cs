/*
 * Each time it is enabled, it reads the io and coin values from PlayerPrefs, resets two bar images
 * to x -260 and tweens them right over one second. It writes the io, coin and total scores to the
 * labels, then hides itself after 5 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public class pointPage : MonoBehaviour
{
    [SerializeField]
    private Text ioText;

    [SerializeField]
    private Text coinText;

    [SerializeField]
    private Text totalText;

    [SerializeField]
    private Image ioImg;

    [SerializeField]
    private Image coinImg;

    float ioLeft;
    float coinLeft;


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
        ioLeft = PlayerPrefs.GetFloat("ioMan");
        coinLeft = PlayerPrefs.GetFloat("coinLeft");
        // The positions are reset on every enable so that the tween replays from the same start.
        ioImg.transform.localPosition = new Vector3(-260f, 9f, 0);
        coinImg.transform.localPosition = new Vector3(-260f, 9f, 0);
        // ioMan acts as a fraction of 260 units and each coin moves 5 units: ioMan 1 reaches x 0
        // and coinLeft 51 reaches -260 + 255 = -5, with snapping to whole units.
        ioImg.transform.DOLocalMoveX(-260f + 260 * ioLeft, 1f, true);
		coinImg.transform.DOLocalMoveX(-260f + (coinLeft* 5f), 1f, true);
        coinText.text = coinLeft + "";
        ioText.text = (ioLeft * 50f) + "";
        // Each io unit is worth 50 points, so ioMan 1 and coinLeft 51 give a total of 101.
        totalText.text = ((ioLeft * 50f) + coinLeft) + "";
        StartCoroutine(gotoMainGame());
    }

    IEnumerator gotoMainGame()
    {
        yield return new WaitForSeconds(5f);
        gameObject.SetActive(false);
    }



}
