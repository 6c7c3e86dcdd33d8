using UnityEngine;
using UnityEngine.SceneManagement;

public class homePage : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("hi");
    }

    // Update is called once per frame
    void Update()
    {
        // On Android the back button reports as Escape, so it also quits the app.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// sceneName must name a scene included in the build.
    /// </summary>
    public void openScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
}
