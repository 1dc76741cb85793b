/*
 * Animates a RectTransform's uniform scale up or down. ScaleUp and ScaleDown only set a direction
 * and start the animation. Each Update then slerps the current scale toward the target by
 * scaleFactor, and snaps it to the target once the x scale comes within
 * scaleClosenessBeforeStopping. The step is per frame, not per second.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PedalMapsSliderHandleHandler : MonoBehaviour
{
	public float scaleUpScale;
	public float scaleDownScale;
	public float scaleFactor = 0.05f;
	public float scaleClosenessBeforeStopping = 0.01f;
	public RectTransform transformToScale;
	private bool scaleDirection = false;
	private bool scaleActive;
	private Vector3 scaleUpScaleVector;
	private Vector3 scaleDownScaleVector;

	// Start is called before the first frame update
	void Start()
    {
		// The target vectors are built once here, so later changes to scaleUpScale or
		// scaleDownScale don't change the targets.
		scaleUpScaleVector = new Vector3(scaleUpScale, scaleUpScale, scaleUpScale);
		scaleDownScaleVector = new Vector3(scaleDownScale, scaleDownScale, scaleDownScale);
	}

	public void ScaleUp()
	{
		scaleDirection = true;
		scaleActive = true;
	}

	public void ScaleDown()
	{
		scaleDirection = false;
		scaleActive = true;
	}

    // Update is called once per frame
    void Update()
    {
		if (scaleActive)
		{
			if (scaleDirection)
			{
				// From 1 toward 1.2 with factor 0.05, x becomes about 1.01 after one frame, and
				// each later step is smaller.
				transformToScale.localScale = Vector3.Slerp(transformToScale.localScale, scaleUpScaleVector, scaleFactor);

				// Only x is tested: with target 1.2 and closeness 0.01, the scale snaps once x
				// passes 1.19.
				if (transformToScale.localScale.x > (scaleUpScale - scaleClosenessBeforeStopping))
				{
					scaleActive = false;
					transformToScale.localScale = scaleUpScaleVector;

				}
			}
			else
			{
				transformToScale.localScale = Vector3.Slerp(transformToScale.localScale, scaleDownScaleVector, scaleFactor);

				if (transformToScale.localScale.x < (scaleDownScale + scaleClosenessBeforeStopping))
				{
					scaleActive = false;
					transformToScale.localScale = scaleDownScaleVector;

				}
			}
		}
	}
}
