/*
 * Animates a spawned currency coin in three phases and then destroys it. It pops up from zero
 * scale while drifting toward the FxManager's position and spinning, then flies to the target for
 * its currency type, then fades and shrinks. The target is looked up once, in Start, so a
 * FxManager with its singleton set must already exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FxCoin : MonoBehaviour
{
    [SerializeField] Image image;

    [SerializeField] CurrencyType currencyType;
    [SerializeField] Vector3 transformRotation;

    /// <summary>
    /// Velocity carried between SmoothDamp calls and shared by the first two phases, so the motion
    /// stays continuous.
    /// </summary>
    Vector3 moveVel;

    void Start()
    {
        transform.localScale = Vector3.zero;
        StartCoroutine(ToTarget(FxManager.GetCoinTarget(currencyType)));
    }

    IEnumerator ToTarget(Transform target)
    {
        // Lerp only approaches 2, so the loop stops at 1.95 and then snaps the scale. At 60 fps
        // each frame closes about 10% of the remaining gap.
        while (transform.localScale.x < 1.95f)
        {
            transform.position = Vector3.SmoothDamp(transform.position, FxManager.Singleton.transform.position, ref moveVel, 0.5f);
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * 2f, Time.deltaTime * 6);
            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + transformRotation * Time.deltaTime * 400);

            yield return CoroutineOptimization.WaitEndFrame;
        }
        transform.localScale = Vector3.one * 2f;

        while (Vector3.Distance(transform.position, target.position) > 0.5f)
        {
            transform.position = Vector3.SmoothDamp(transform.position, target.position, ref moveVel, 0.2f);
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.deltaTime * 10);
            transform.rotation = Quaternion.Euler(Vector3.Lerp(transform.rotation.eulerAngles, Vector3.zero, Time.deltaTime * 400));

            yield return CoroutineOptimization.WaitEndFrame;
        }
        // Alpha drops by 5 per second, so a fully opaque coin fades out in about 0.2 s.
        while (image.color.a > 0)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, image.color.a - Time.deltaTime * 5);
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime * 5);
            yield return CoroutineOptimization.WaitEndFrame;
        }

        Destroy(gameObject);
    }
}
