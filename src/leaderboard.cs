/*
 * Fetches the player's own rank and a ranked list from the server each time the object is enabled,
 * and fills the UI from the reply. OnEnable reads the base address from serverManager and starts
 * fetchRank, which builds the request with createUrl. The reply is parsed by splitting its text on
 * fixed JSON markers, not with a JSON parser. The player's rank, name and score are written, and
 * scoreCont is cloned once per list entry under content; OnDisable removes those clones so the
 * next enable starts empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
public class leaderboard : MonoBehaviour
{
    [SerializeField]
    private Text playerRank;
    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Text playerScore;
    /// <summary>
    /// Hidden row template; only its clones are shown and destroyed.
    /// </summary>
    public GameObject scoreCont;
    public GameObject content;
    public GameObject server; 
    private string baseUrl;

    void Start()
    {
        

    }

    // Update is called once per frame
    void Update()
    {
        
    }
    void OnEnable()
    {

        // baseUrl must be set before fetchRank runs, because createUrl prefixes every request with
        // it.
        baseUrl = server.GetComponent<serverManager>().baseUrl;
        StartCoroutine(fetchRank());
    }

    void OnDisable()
    {
         // Only clones renamed in fetchRank are destroyed, so the template and any other children
         // stay.
         foreach (Transform child in content.transform) {
            if(child.gameObject.name == "newScoreContainer"){
                GameObject.Destroy(child.gameObject);
            }
        }

    }

    IEnumerator fetchRank()
    {
        Dictionary<string, string> tempDictionary = new Dictionary<string, string>();
        // The stored player id is sent with score 0.
        tempDictionary.Add("id", PlayerPrefs.GetString("fb_id") );
        tempDictionary.Add("score", "0");

    

        string url = createUrl("getplayer-rank",tempDictionary);
        Debug.Log(url);

        UnityWebRequest request = UnityWebRequest.Post(url,"POST");
        request.SetRequestHeader("api-key", "YOUR_API_KEY"); 
        yield return request.SendWebRequest();

        
        if (request.error == null)
        {
                Debug.Log("WWW Ok!: " + request.downloadHandler.text);

                string[] data=request.downloadHandler.text.Split(new string[] { "\"data\":" }, System.StringSplitOptions.None);
                // Drops the last character, the brace closing the outer object, so dataList holds
                // only the data object.
                string dataList =data[1].Substring(0, data[1].Length - 1);
                
                Debug.Log(dataList);
                // The first rank marker is the player's own rank, since it comes before rankList.
                string[] ownRank =dataList.Split(new string[] { "\"rank\":" }, System.StringSplitOptions.None);
                
                string[] ownScore =  ownRank[1].Split(new string[] { ",\"score\":" }, System.StringSplitOptions.None);

                playerRank.text = ownScore[0] + "";
                playerName.text = PlayerPrefs.GetString("displayName");
                // With ownRank[1] as 7,"score":350,"rankList":[...], ownScore gives rank 7 and
                // this split gives score 350.
                string[] plscore =  ownScore[1].Split(new string[] { ",\"rankList\":" }, System.StringSplitOptions.None);
                playerScore.text = plscore[0] + "";

                // The four characters trimmed below close the last entry, the list and the data
                // object.
                string[] scoreData=dataList.Split(new string[] { "\"rankList\":[{" }, System.StringSplitOptions.None);
                // An empty rank list has no "[{", so there is no entry to read.
                string scoreList = scoreData.Length > 1 ? scoreData[1].Substring(0, scoreData[1].Length - 4) : string.Empty;
                
                Debug.Log(scoreList+"");

                string[] scoreListName=scoreList.Split(new string[] { "\"},{\"" }, System.StringSplitOptions.RemoveEmptyEntries);
                List<string> templist=new List<string>();

                foreach(string  val in scoreListName)
                {
                    try {
                        
                        Debug.Log(val +"");
                        // Each entry is cut at the name marker; without a name there is one piece
                        // and the name shows empty.
                        string[] fb_idname=val.Split(new string[] { ",\"name\":\"" }, System.StringSplitOptions.RemoveEmptyEntries);
                       
                        string entryName;
                         if(fb_idname.Length>1){
                            entryName=fb_idname[1];
                         }
                         else{
                             entryName="";
                         }
                        Debug.Log(entryName);
                        
                        // A missing rank makes rankScore[1] throw; the catch below logs it and
                        // skips only that entry.
                        string[] rankScore=fb_idname[0].Split(new string[] { "\",\"rank\":" }, System.StringSplitOptions.RemoveEmptyEntries);
                        string rank=rankScore[1];
                        Debug.Log(rank);
                        string[] scorefb=rankScore[0].Split(new string[] { "\",\"fb_id\":\"" }, System.StringSplitOptions.RemoveEmptyEntries);
                        Debug.Log(scorefb[0]);
                        // Without a piece after the score marker, the score shows as 0.
                        string[] gval=scorefb[0].Split(new string[] { "score\":\"" }, System.StringSplitOptions.RemoveEmptyEntries);
                        string gmscore;
                        if(gval.Length>1){
                            gmscore=gval[1];
                         }
                         else{
                             gmscore="0";
                         }
                        Debug.Log(gmscore);
                    // Rows are kept as rank,name,score text for the loop below to rebuild.
                    templist.Add(rank+","+entryName+","+gmscore);
                }
                    catch (System.Exception exception)
                    {
                       Debug.LogError("Value in string was not an int.");
                       Debug.LogException(exception);
                    }
                }
                // The grid's fixed row or column count is set to the number of parsed entries.
                content.GetComponent<GridLayoutGroup>().constraintCount = templist.Count;
                
                for(int i=0;i<templist.Count;i++)
                {
                    
                        Debug.Log(templist[i] +"");

                        Transform newCont = Instantiate(scoreCont.transform,content.transform);
    
                        newCont.localPosition = new Vector3(scoreCont.transform.localPosition.x,scoreCont.transform.localPosition.y,0);
                        newCont.gameObject.SetActive(true);
                        // OnDisable finds clones by this name.
                        newCont.name ="newScoreContainer";

                        string[] temparr=templist[i].Split(new string[] { "," }, System.StringSplitOptions.None);
                        Transform rank = newCont.Find("leaderPart/rank");
                        rank.GetComponent<Text>().text = temparr[0] + "";
                        // Rank and score hold no comma, so a name with commas is everything between them.
                        Transform name = newCont.Find("leaderPart/playerName");
                        name.GetComponent<Text>().text = string.Join(",", temparr, 1, temparr.Length - 2) + "";
                        Transform score = newCont.Find("leaderPart/score");
                        score.GetComponent<Text>().text = temparr[temparr.Length - 1] + "";

                }


              
        }
        else
        {
            Debug.Log("WWW Error: " + request.error);
        }    
        request.Dispose();
      
    }

    /// <summary>
    /// Joins key=value pairs with &amp; after the endpoint, without escaping: id 42 and score 0
    /// give baseUrl + "getplayer-rank?id=42&amp;score=0".
    /// </summary>
    private string createUrl(string urlEnd,Dictionary<string, string> val)
    {
  
        string url = baseUrl+urlEnd+"?" ;
        List<string> pairs=new List<string>();
        foreach(KeyValuePair<string, string> pair in val)
        {
          pairs.Add(pair.Key+"="+pair.Value);
        }
        url+=string.Join("&", pairs.ToArray());

        return url;

    }
}
