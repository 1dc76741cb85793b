/*
 * Runs a screen saver made of two tween playlists: one moves and fades a graphic, and the other
 * fades an image. Initialize runs once, from whichever of OnEnable or Start comes first. It
 * records the graphic's starting position and colour, binds the graphic and image as targets of
 * the matching tweens, and ties the mover playlist to the toggle object's state.
 * EnableScreenSaver, DisableScreenSaver and RestartScreenSaver then show, hide or reset the holder
 * and playlists.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayScreenSaverHandler : MonoBehaviour
{
    [SerializeField] private TweenPlaylist graphicMoverPlaylist;
    [SerializeField] private TweenPlaylist imagePlaylist;
    [SerializeField] private GenericToggleGameobjects genericToggleGameobjects;
    [SerializeField] private GameObject screenSaverHolder;
    [SerializeField] private Graphic graphicToMove;
    [SerializeField] private Image imageToFade;
    [SerializeField] private bool enableScreenSaverOnStart;
    private Vector3 positionGraphicToMoveOriginal;
    private Color colorGraphicToMoveOriginal;
    private bool initialized;

    private void Start()
    {
        Initialize();
    }

    private void OnEnable()
    {
        Initialize();
    }

    private void Initialize()
    {
        // The guard makes later OnEnable calls and the Start call do nothing. This keeps the state
        // callback from being added twice and stops the recorded position and colour from being
        // overwritten by moved values.
        if (initialized)
        {
            return;
        }

        initialized = true;
        
        if (graphicToMove)
        {
            positionGraphicToMoveOriginal = graphicToMove.rectTransform.position;
            colorGraphicToMoveOriginal = graphicToMove.color;
            SetGraphicInMoverPlaylist();
            // A true state restarts the mover playlist from its first tween; a false state stops
            // it.
            genericToggleGameobjects.AddStateChangeCallback(
                delegate(bool state)
                {
                    if (state)
                    {
                        graphicMoverPlaylist.PlayFromBeginning();
                    }
                    else
                    {
                        graphicMoverPlaylist.Stop();
                    }
                }
            );
        }

        if (imageToFade)
        {
            SetImageInPlaylist();
        }

        // Enabled last, so the playlists start with their tweens bound and the original position
        // and colour already read.
        if (enableScreenSaverOnStart)
        {
            EnableScreenSaver();
        }
    }

    private void SetGraphicInMoverPlaylist()
    {
        foreach (TweenSelector tweenSelector in graphicMoverPlaylist.Tweens)
        {
            switch (tweenSelector.OperatorType)
            {
                // Each tween is pointed at the graphic according to its operator type. Tweens of
                // other operator types are left unchanged.
                case TweenSelectorOperatorType.POSITIONTARGET:
                    ((TweenSelectorOperatorPositionTarget) tweenSelector.selectorOperator).OperatorTransform = graphicToMove.rectTransform;
                    break;
                case TweenSelectorOperatorType.FADE:
                    ((TweenSelectorOperatorFade) tweenSelector.selectorOperator).Graphic = graphicToMove;
                    break;
            }
        }
    }

    private void SetImageInPlaylist()
    {
        foreach (TweenSelector tweenSelector in imagePlaylist.Tweens)
        {
            // Only fade tweens are retargeted to the image; other tweens in the image playlist
            // keep their targets.
            if (tweenSelector.OperatorType == TweenSelectorOperatorType.FADE)
            {
                ((TweenSelectorOperatorFade)tweenSelector.selectorOperator).FadeTarget = imageToFade;
            }
        }
    }

    public void EnableScreenSaver()
    {
        screenSaverHolder.SetActive(true);
        graphicMoverPlaylist.Play();
        imagePlaylist.Play();
        genericToggleGameobjects.ResetStateAndTimer(false);
    }

   public void DisableScreenSaver()
    {
        // Besides stopping both playlists, this deactivates the image and graphic objects.
        // EnableScreenSaver does not reactivate them, but RestartScreenSaver does.
        graphicMoverPlaylist.Stop();
        imagePlaylist.Stop();
        screenSaverHolder.SetActive(false);
        if (imageToFade)
        {
            imageToFade.gameObject.SetActive(false);
        }
        if (graphicToMove)
        {
            graphicToMove.gameObject.SetActive(false);
        }
    }

    public void RestartScreenSaver()
    {
        // The mover playlist is stopped and its object deactivated rather than restarted here.
        // Only the image playlist restarts from the beginning, while the mover can be restarted by
        // the toggle callback set in Initialize.
        graphicMoverPlaylist.Stop();
        graphicMoverPlaylist.gameObject.SetActive(false);
        if (imageToFade)
        {
            imageToFade.gameObject.SetActive(true);
        }
        if (graphicToMove)
        {
            // Restores the position and colour read in Initialize, undoing the movement and fading
            // from the earlier run.
            graphicToMove.rectTransform.position = positionGraphicToMoveOriginal;
            graphicToMove.color = colorGraphicToMoveOriginal;
            graphicToMove.gameObject.SetActive(true);
        }
        // The toggle is reset before the image playlist and holder start again, matching the order
        // used in EnableScreenSaver.
        genericToggleGameobjects.ResetStateAndTimer(false);
        imagePlaylist.PlayFromBeginning();
        screenSaverHolder.SetActive(true);
    }
}
