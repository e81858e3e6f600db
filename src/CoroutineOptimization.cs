using UnityEngine;

/// <summary>
/// Cached yield instructions, so coroutines do not allocate a new one on every wait.
/// </summary>
public static class CoroutineOptimization
{
    public static readonly WaitForEndOfFrame WaitEndFrame = new WaitForEndOfFrame();
    public static readonly WaitForSeconds WaitSeconds05 = new WaitForSeconds(0.5f);
    public static readonly WaitForSeconds WaitSeconds2 = new WaitForSeconds(2f);
    public static readonly WaitForSeconds WaitSeconds4 = new WaitForSeconds(4f);
    public static readonly WaitForSeconds WaitSeconds60 = new WaitForSeconds(60f);
}
