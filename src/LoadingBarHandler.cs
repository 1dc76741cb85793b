/*
 * Shows progress by scaling the bar image horizontally by a value from 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingBarHandler : MonoBehaviour
{
    [SerializeField] private Image loadingBar;

    [SerializeField] private bool testEnable;
    private float testValue;
    private void Update()
    {
        if (testEnable)
        {
            // The test value grows by 0.005 each frame, so one cycle takes about 200 frames before
            // it wraps to 0.
            testValue += 0.005f;

            if (testValue > 1f)
            {
                testValue = 0;
            }
            
            SetLoadingBarValueNormalized(testValue);
        }
    }

    public void SetLoadingBarValueNormalized(float normalizedValue)
    {
        loadingBar.rectTransform.localScale = new Vector3(normalizedValue,1,1);
    }
}
