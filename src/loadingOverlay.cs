/*
 * Spins the loading image endlessly, one full turn per second at constant speed.
 */
using UnityEngine;
using UnityEngine.UI;
using DG;
using DG.Tweening;
public class loadingOverlay : MonoBehaviour
{
    public Image loadingImg;
    // Start is called before the first frame update
    void Start()
    {
        // A loop count of -1 repeats without end.
        loadingImg.transform.DORotate(new Vector3(0, 0, -360), 1, RotateMode.FastBeyond360).SetLoops(-1).SetEase(Ease.Linear);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
