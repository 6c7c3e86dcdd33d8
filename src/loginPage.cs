/*
 * Signs the player in with Facebook or Google, stores the profile in PlayerPrefs, registers the
 * player on the server and opens the level selection scene. Both paths end alike: displayName,
 * fb_id (the provider's user id) and picUrl are saved, the picture goes into profilePic, and
 * createUser sends the registration and loads levelSelectPage whatever the reply. Awake prepares
 * both SDKs and, once Firebase dependencies check out, listens for invite links, which skip
 * sign-in and open mainGame directly.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Google;
using UnityEngine.SceneManagement;
using System.Threading.Tasks;
using Firebase;
using Firebase.DynamicLinks;
using Firebase.Extensions;
using UnityEngine.Networking;

public class loginPage : MonoBehaviour
{
    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Image profilePic;
    [SerializeField]
    private Button fbBtn;
    /// <summary>
    /// Shown during a Facebook sign-in; hidden on cancel, on a failed name lookup, or when the
    /// picture arrives.
    /// </summary>
    [SerializeField]
    private GameObject loader;
    [SerializeField]
    private GameObject server;
    private string webClientId = "YOUR_GOOGLE_WEB_CLIENT_ID.apps.googleusercontent.com";

    private GoogleSignInConfiguration configuration;
    public Text infoText;

    void Start()
    {
        profilePic.gameObject.SetActive(false);
        playerName.gameObject.SetActive(false);
        loader.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void Awake()
    {
      

        // If the SDK is already initialized, only the app activation is repeated.
        if (!FB.IsInitialized)
        {
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            FB.ActivateApp();
        }



        configuration = new GoogleSignInConfiguration
        {
            WebClientId = webClientId,
            RequestIdToken = true
        };

        CheckFirebaseDependencies();
       
    }



    private void CheckFirebaseDependencies()
    {

        // The link handler is attached only when dependencies are available; otherwise the status
        // is logged and invites are not handled.
        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            var dependencyStatus = task.Result;
            if (dependencyStatus == Firebase.DependencyStatus.Available)
            {
                DynamicLinks.DynamicLinkReceived += OnDynamicLink;
            }
            else
            {
                Debug.LogError(string.Format(
                  "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            }
        });
    }

    /// <summary>
    /// An invite link ends in "room" + number + level: the room to join, then its level digit.
    /// </summary>
    void OnDynamicLink(object sender, System.EventArgs args)
    {
        string link = ((ReceivedDynamicLinkEventArgs)args).ReceivedDynamicLink.Url.OriginalString;
        // For a link ending in /room12345, room is "room12345", personalGame becomes "room1234"
        // and currentLevel 5.
        string room = link.Substring(link.LastIndexOf('/') + 1);
        PlayerPrefs.SetString("personalGame", room.Substring(0, room.Length - 1));
        PlayerPrefs.SetFloat("currentLevel", float.Parse(room.Substring(room.Length - 1)));
        // Marks that the game was opened from an invite.
        PlayerPrefs.SetString("fromDynamic", "true");
        SceneManager.LoadScene("mainGame");
    }

    public void openScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }

    public void fbLogin()
    {



        var perms = new List<string>() { "public_profile" };
        FB.LogInWithReadPermissions(perms, AuthCallback);
        Debug.Log(FB.Android.KeyHash);
        // The button stays hidden and the loader shown until AuthCallback runs, which restores
        // them if login did not complete.
        fbBtn.gameObject.SetActive(false);
        loader.SetActive(true);
    }
    void AuthCallback(ILoginResult result)
    {

        // The session state is checked, not the result, so any outcome without a session counts as
        // a cancel.
        if (FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            var aToken = AccessToken.CurrentAccessToken;
            // Print current access token's User ID
            Debug.Log(aToken.UserId);
            PlayerPrefs.SetString("fb_id",aToken.UserId);
            // The name arrives later in GetFacebookData, which goes on to registration; the
            // picture loads alongside.
            FB.API("me?fields=name", HttpMethod.GET, GetFacebookData);

            string picUrl="https://graph.facebook.com/"+AccessToken.CurrentAccessToken.UserId+"/picture?width=240&height=240&type=square&redirect=true";
            PlayerPrefs.SetString("picUrl",picUrl);
            StartCoroutine(getFBPicture(picUrl));
            // Print current access token's granted permissions
            foreach (string perm in aToken.Permissions)
            {
                Debug.Log(perm);
            }
            Debug.Log(aToken.UserId);
        }
        else
        {
            Debug.Log("User cancelled login");
            fbBtn.gameObject.SetActive(true);
            loader.SetActive(false);
        }
    }

    void GetFacebookData(IGraphResult result)
    {

        // A failed graph request, or one without the name, returns to the login button as a
        // cancelled login does.
        if (result.ResultDictionary == null || !result.ResultDictionary.ContainsKey("name"))
        {
            fbBtn.gameObject.SetActive(true);
            loader.SetActive(false);
            return;
        }
        string fbName = result.ResultDictionary["name"].ToString();

        Debug.Log("fbName: " + fbName);
        playerName.text = fbName + "";
        playerName.gameObject.SetActive(true);
        PlayerPrefs.SetString("displayName", fbName);
        
        // Registration starts only after the name is stored, because createUser reads displayName
        // from PlayerPrefs.
        StartCoroutine(createUser());
    }

    public IEnumerator getFBPicture(string picUrl)
    {
        var www = new WWW(picUrl);
        Debug.Log(picUrl);
        yield return www;

        // On failure the picture stays hidden and the loader stays shown.
        if (www.isDone && www.error == null)
        {
            Debug.Log("waiting" + www.bytesDownloaded);
            Texture2D texture = www.texture;
            profilePic.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2());
            profilePic.gameObject.SetActive(true);
            loader.SetActive(false);
        }
        www.Dispose();

    }

    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    void OnHideUnity(bool isGameShown)
    {
        // Pauses game time while the Facebook overlay hides the game, and resumes when it returns.
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    IEnumerator createUser()
    {

        // Sends the stored id and name with score 0 to user-register, then loads levelSelectPage
        // whether or not the request succeeded.
        Dictionary<string, string> tempDictionary = new Dictionary<string, string>();
        tempDictionary.Add("fb_id", PlayerPrefs.GetString("fb_id") );
        tempDictionary.Add("f_name", PlayerPrefs.GetString("displayName") );
        tempDictionary.Add("score", "0");

    

        string url = createUrl("user-register",tempDictionary);
        Debug.Log(url);
        UnityWebRequest request = UnityWebRequest.Post(url,"POST");
        request.SetRequestHeader("api-key", "YOUR_API_KEY"); 
        yield return request.SendWebRequest();

          if (request.error ==null)
        {
                Debug.Log("WWW Ok!: " + request.downloadHandler.text);
        }
        else
        {
            Debug.Log("WWW Error: " + request.error);
        }    
        request.Dispose();
        SceneManager.LoadScene("levelSelectPage");
    }

   private string createUrl(string urlEnd,Dictionary<string, string> val)
    {
  
        // Wraps the pairs in data={...} with keys and values quoted as JSON: fb_id 42 becomes
        // "fb_id":"42" before escaping. The braces stay unescaped.
        string url = server.GetComponent<serverManager>().baseUrl+urlEnd+"?data={" ;
        List<string> pairs=new List<string>();
        foreach(KeyValuePair<string, string> pair in val)
        {
          // Values are escaped as JSON strings, and the whole list for the query string.
          pairs.Add("\""+pair.Key +"\""+":"+"\""+ pair.Value.Replace("\\", "\\\\").Replace("\"", "\\\"")+"\"");
        }
        url+=System.Uri.EscapeDataString(string.Join(",", pairs.ToArray()));
        url+="}";
        return url;


    }

    public void OnSignIn()
    {
        // The configuration is applied again on each sign-in, asking for an ID token and profile
        // and turning game sign-in off.
        GoogleSignIn.Configuration = configuration;
        GoogleSignIn.Configuration.UseGameSignIn = false;
        GoogleSignIn.Configuration.RequestIdToken = true;
        GoogleSignIn.Configuration.RequestProfile = true;
        // The continuation touches the UI, PlayerPrefs and coroutines, so it runs on the main
        // thread.
        GoogleSignIn.DefaultInstance.SignIn().ContinueWithOnMainThread(
          OnAuthenticationFinished);
    }



   internal void OnAuthenticationFinished(Task<GoogleSignInUser> task)
    {
        if (task.IsFaulted)
        {
            using (IEnumerator<System.Exception> enumerator =
                    task.Exception.InnerExceptions.GetEnumerator())
            {
                // Only the first inner exception is reported, with its sign-in status.
                if (enumerator.MoveNext())
                {
                    GoogleSignIn.SignInException error =
                            (GoogleSignIn.SignInException)enumerator.Current;
                    AddStatusText("Got Error: " + error.Status + " " + error.Message);
                }
                else
                {
                    AddStatusText("Got Unexpected Exception?!?" + task.Exception);
                }
            }
        }
        else if (task.IsCanceled)
        {
            AddStatusText("Canceled");
        }
        else
        {

        
        AddStatusText("Welcome: " + task.Result.DisplayName + "!"+task.Result.ImageUrl.OriginalString+"<>"+task.Result.UserId);
        playerName.text = task.Result.DisplayName + "";
        playerName.gameObject.SetActive(true);
        PlayerPrefs.SetString("displayName", task.Result.DisplayName);
        // The Google user id goes under fb_id, so both providers' ids are used the same way
        // afterwards.
        PlayerPrefs.SetString("fb_id",task.Result.UserId);
        PlayerPrefs.SetString("picUrl", task.Result.ImageUrl.OriginalString);

        // Registration and the picture download run together; createUser's scene change does not
        // wait for the picture.
        StartCoroutine(createUser());
        StartCoroutine(getFBPicture(task.Result.ImageUrl.OriginalString));

        }



    }


    private void AddStatusText(string val)
    {

        // Each call replaces the previous status rather than appending.
        infoText.text = val ;
    }
}
