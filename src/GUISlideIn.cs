/*
 * Animates a UI element's size from zero up to a target size, on one or both axes, whenever it is
 * triggered. Awake picks the RectTransform and the target size, and it turns the script off if no
 * axis is selected or there is no element. OnEnable or Start, or an outside caller, then runs
 * SlideIn. SlideIn starts one coroutine per axis. Each coroutine scales its axis by sizeByTime,
 * then sets the full target size. The handles coroutineX and coroutineY let a new SlideIn stop a
 * run that is still going before it restarts.
 */
using UnityEngine;
using System.Collections;

public class GUISlideIn : MonoBehaviour {

    #region Variables

    [Tooltip("If null it uses 'GetComponent<RectTransform>()' on this GameObject.")]
    [SerializeField] private RectTransform slideInElement;

    [Tooltip("Slide in vertically from the RectTransform pivot")]
    [SerializeField] private bool verticalSlide = false;

    [Tooltip("Slide happens on Start, if disabled you need to call 'SlideIn()'.")]
    [SerializeField] private bool slideInOnStart = false;

    /// <summary>
    /// Running enumerators, kept so a repeated SlideIn can stop them; each one sets its own field
    /// back to null when it finishes.
    /// </summary>
    private System.Collections.IEnumerator coroutineX;
    private System.Collections.IEnumerator coroutineY;

    [Tooltip("Speed of the slide in: 1 = 1 second, 2 = 0.5 second.")]
    [SerializeField] private float speed = 1;

    [Tooltip("If both are 0 it uses current object size.")]
    [SerializeField] private Vector2 targetSize = Vector2.zero;

    [Tooltip("Slide in horizontally from the RectTransform pivot")]
    [SerializeField] private bool horizontalSlide = true;

    [Tooltip("Slide happens on OnEnable, if disabled you need to call 'SlideIn()', if true 'slideInOnStart' is ignored.")]
    [SerializeField] private bool slideInOnEnable = true;

    /// <summary>
    /// Multiplier of the target size at each curve time. The default single key makes a constant 1,
    /// so the element jumps straight to full size.
    /// </summary>
    [SerializeField] private AnimationCurve sizeByTime = new AnimationCurve(new Keyframe(0f, 1f));
    #endregion

    #region Engine Methods

    void Awake ()
    {
        // Unity's overloaded bool on objects treats both null and destroyed references as false.
        if (!slideInElement)
        {
            slideInElement = GetComponent<RectTransform>();
        }
        // Both flags false leaves nothing to animate.
        if (!horizontalSlide && !verticalSlide)
        {
            Debug.Log("[GUI SLIDE IN] Both horizontal slide and vertical slide are disabled, disabling script.");
            this.enabled = false;
            return;
        }
        if (!slideInElement)
        {
            Debug.LogError("[GUI SLIDE IN] Element: '" + gameObject.name + "' is not a GUI or doesn't have 'slideInElement' set.");
            this.enabled = false;
            return;
        }
        // Zero means take the element's size as authored at Awake, before any ToZero call shrinks
        // it.
        if (targetSize == Vector2.zero)
        {
            targetSize = slideInElement.sizeDelta;
        }
    }

    void Start ()
    {
        // Unity runs OnEnable before Start, so when slideInOnEnable is true the slide has already
        // begun and Start must not start it again.
        if (!slideInOnEnable && slideInOnStart)
        {
            SlideIn();
        }
    }

    void OnEnable ()
    {
        if (slideInOnEnable)
        {
            SlideIn();
        }
    }
    #endregion

    #region Public Methods

    public void ToZero ()
    {
        slideInElement.sizeDelta = Vector2.zero;
    }

    /// <summary>
    /// The callback goes to one coroutine only: the vertical one when both axes slide, otherwise
    /// the horizontal one. fromZero false keeps the current size, but a disabled axis is still
    /// reset below.
    /// </summary>
    public void SlideIn(System.Action Callback = null, bool fromZero = true)
    {
        if (fromZero)
        {
            ToZero();
        }
        if (horizontalSlide)
        {
            if (coroutineX != null)
            {
                StopCoroutine(coroutineX);
            }
            coroutineX = SlideInX(slideInElement, verticalSlide ? null : Callback);
            StartCoroutine(coroutineX);
        }
        else {
            // With no horizontal slide, width jumps to target and height is set to 0 for SlideInY
            // to grow.
            slideInElement.sizeDelta = new Vector2(targetSize.x, 0);
        }
        if (verticalSlide)
        {
            if (coroutineY != null)
            {
                StopCoroutine(coroutineY);
            }
            coroutineY = SlideInY(slideInElement, Callback);
            StartCoroutine(coroutineY);
        }
        else
        {
            // This zeroes width even after SlideInX started, but that coroutine writes width again
            // on its first step.
            slideInElement.sizeDelta = new Vector2(0, targetSize.y);
        }
    }
    #endregion

    #region Private Methods

    private System.Collections.IEnumerator SlideInX(RectTransform tr, System.Action Callback)
    {
        // curveTime is the time along the curve. With speed 2, it passes 0.995 after about 0.4975
        // seconds. Speed must be positive, or the loop never ends.
        float range = 0.995f;
        float curveTime = 0;
        while (curveTime < range)
        {
            curveTime += Time.deltaTime * speed;
            // Height is carried over unchanged, so the two axis coroutines can run at once without
            // overwriting each other.
            tr.sizeDelta = new Vector2(sizeByTime.Evaluate(curveTime) * targetSize.x, tr.sizeDelta.y);
            yield return null;
        }
        // This sets both axes. Because X stops at 0.995 and Y at 0.9995, X can finish first;
        // SlideInY then overwrites the height again on its next step.
        tr.sizeDelta = targetSize;
        if(Callback != null){
            Callback();
        }
        coroutineX = null;
    }

    private System.Collections.IEnumerator SlideInY(RectTransform tr, System.Action Callback)
    {
        // A tighter bound than X's, so at speed 1 and 60 frames per second Y may run one frame
        // longer.
        float range = 0.9995f;
        float curveTime = 0;
        while (curveTime < range)
        {
            curveTime += Time.deltaTime * speed;
            tr.sizeDelta = new Vector2(tr.sizeDelta.x, sizeByTime.Evaluate(curveTime) * targetSize.y);
            yield return null;
        }
        tr.sizeDelta = targetSize;
        if (Callback != null)
        {
            Callback();
        }
        coroutineY = null;
    }

    #endregion


}
