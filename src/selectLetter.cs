using UnityEngine;

/// <summary>
/// Shows the letter picked from a button in a text field.
/// </summary>
public class selectLetter : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.Text displayText;

    // Start is called before the first frame update
    void Start()
    {
            
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Intended for a UI button event passing the chosen letter.
    /// </summary>
    public void selectALetter(string letter)
    {
        Debug.Log(letter);
        displayText.text = letter;

    }
}
