/*
 * Moves a RectTransform around its starting local position in one-pixel steps along the edge of a
 * square, and separately shows a test overlay once per cycle. Update counts the shift timer down.
 * One coroutine places the transform at the end of each frame and, when the timer runs out, resets
 * the timer and asks GetNew for the next offset. A second coroutine counts down 60 seconds on a
 * label, shows the overlay for timeTestOverlayActive seconds and increments the shown counter.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TMPro;



public class RectTransformShifter : MonoBehaviour
{
    [SerializeField]
    private RectTransform rectTransformToShift;

    [SerializeField]
    private int pixelsToShift = 8;

    private Vector2Int startPosition;

    [SerializeField]
    private float timeToShift = 1f;

    [SerializeField]
    private float timeToShiftCurrent;

    [SerializeField]
    private Vector2Int currentShift = Vector2Int.zero;

    [SerializeField]
    private Vector2Int lastShift = Vector2Int.zero;

    private bool shiftOnX;
    private bool shiftPositive;

    [SerializeField]
    private GameObject testOverlay;

    [SerializeField]
    private float timeTestOverlayActive = 5;

    [SerializeField]
    private bool shiftSmoothly;

    [SerializeField]
    private int minutesShown;

    [SerializeField]
    private TextMeshProUGUI minutesShownText;

    [SerializeField]
    private TextMeshProUGUI secondCounter;

    // Start is called before the first frame update
    void Start()
    {
        if (rectTransformToShift == null)
        {
            rectTransformToShift = GetComponent<RectTransform>();
        }

        // The start position is truncated to whole units, so any fractional starting coordinates
        // are dropped.
        startPosition = new Vector2Int((int)rectTransformToShift.transform.localPosition.x, (int)rectTransformToShift.transform.localPosition.y);

        // Keeps the divisor used in ShiftOnTimeToShift away from zero.
        if (timeToShift < 0.01f)
        {
            timeToShift = 1;
        }

        StartCoroutine(ShiftOnTimeToShift());
        StartCoroutine(HandleTestOverlay());
    }

    // Update is called once per frame
    void Update()
    {
        timeToShiftCurrent -= Time.deltaTime;

    }

    IEnumerator ShiftOnTimeToShift()
    {
        while(true)
        {
            yield return new WaitForEndOfFrame();

            float normalTime = 1;
            if (shiftSmoothly)
            {
                // The lerp factor is 1 minus the fraction of time remaining: with a timeToShift of
                // 1 and 0.25 left, the position is 75% of the way from lastShift to currentShift.
                // Without smoothing the factor is 0, so the transform sits at lastShift, one step
                // behind currentShift.
                normalTime = timeToShiftCurrent / timeToShift;
            }

            Vector2 lerpedShift = Vector2.Lerp(lastShift, currentShift, 1- normalTime);
            rectTransformToShift.transform.localPosition = startPosition + lerpedShift;

            if (timeToShiftCurrent <= 0)
            {
                timeToShiftCurrent = timeToShift;
                Shift();

            }

        }


    }

    IEnumerator HandleTestOverlay()
    {
        while(true)
        {
            int secondsLeft = 60;
            while (secondsLeft > 0)
            {
                secondsLeft--;
                secondCounter.text = secondsLeft.ToString();
                yield return new WaitForSeconds(1);
            }

            testOverlay.SetActive(true);
            minutesShown++;
            minutesShownText.text = "Minutes shown: " + minutesShown;

            yield return new WaitForSeconds(timeTestOverlayActive);
            testOverlay.SetActive(false);
        }
    }

    void Shift()
    {
        lastShift = currentShift;

        currentShift = GetNew(currentShift);
    }

    Vector2Int GetNew(Vector2Int old)
    {
        Vector2Int newShiftos = old;

        // With a pixelsToShift of 8, maxMin is 4. Starting from (0,0), the offset walks y down to
        // -4, then x up to 4, y up to 4 and x down to -4, and then keeps circling that square.
        // pixelsToShift must be at least 2 for any turn to happen.
        int maxMin = pixelsToShift / 2;

        int adder = 0;

        if (shiftPositive)
        {
            adder++;
        }
        else
        {
            adder--;
        }

        if (shiftOnX)
        {
            newShiftos.x += adder;
            if (newShiftos.x == maxMin || newShiftos.x == -maxMin)
            {
                shiftOnX = !shiftOnX;
            }
        }
        else
        {
            newShiftos.y += adder;
            if (newShiftos.y == maxMin || newShiftos.y == -maxMin)
            {
                shiftOnX = !shiftOnX;
                shiftPositive = !shiftPositive;
            }



        }

        return newShiftos;
    }



}
