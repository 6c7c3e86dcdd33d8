using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using card.io.veldebex;

/// <summary>
/// Shows each achievement's progress as "heading (achieved/target)". The lists are matched by
/// index, so headingText, targetVal, achievedVal and checkMark need at least as many entries as
/// title.
/// </summary>
public class achievement : MonoBehaviour
{
    public GameObject server;
    
    public List<Text> title = new List<Text>();
    public List<Button> checkMark = new List<Button>();
    public List<String> headingText = new List<string>();
    public List<float> targetVal = new List<float>();
    public List<float> achievedVal = new List<float>();

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnEnable()
    {
        
        // Progress is stored as one comma-separated string. Empty entries are kept, so a doubled
        // comma does not shift later values.
        String[] entries = PlayerPrefs.GetString("achievement").Split(new[] { "," }, StringSplitOptions.None);
        int num = 0;
        foreach (var a in entries)
        {
            try
            {
                
                // An entry that fails to parse, or that goes past the end of achievedVal, is
                // caught and skipped. num still advances, so the entries after it keep their
                // positions.
                this.achievedVal[num] = float.Parse(a);
            }
            catch (Exception)
            {
                
            }

            num++;
        }

        for(int i=0;i<title.Count;i++)
        {
            
            title[i].text = this.headingText[i] + " (" + this.achievedVal[i] + "/" + this.targetVal[i] + ")";
            // The check mark is interactable only while progress is below its target.
            if (this.achievedVal[i]>=this.targetVal[i])
            {
                this.checkMark[i].interactable = false;
            }
            else
            {
                this.checkMark[i].interactable = true;
            }
        }
    }
}
