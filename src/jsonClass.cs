using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// All three fields are kept as strings, so score must be parsed before any arithmetic.
/// </summary>
public class jsonClass : MonoBehaviour
{
    public string fb_id;
    public string f_name;
    public string score;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
