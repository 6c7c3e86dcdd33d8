/*
 * Fills a popup's word, word-type and meaning labels with the three strings passed to setWord,
 * replacing whatever they showed before.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class meaningPop : MonoBehaviour
{
    [SerializeField]
    private Text word;

    [SerializeField]
    private Text wordType;

    [SerializeField]
    private Text wordMeaning;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void setWord(string realWord, string realWordType, string realWordMeaning)
    {
        word.text = realWord;
        wordType.text = realWordType;
        wordMeaning.text = realWordMeaning;
    }
}
