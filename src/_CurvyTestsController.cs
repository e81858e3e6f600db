using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;

public class _CurvyTestsController : SplineController {
    /// <summary>
    /// Runs after each controller update and logs the spline segment at the current position and
    /// the nearest point on it.
    /// </summary>
    protected override void UserAfterUpdate()
    {
        float t = GetTF(this.Position);
        CurvySplineSegment gg = Spline.TFToSegment(t);
        Debug.Log("Segment: " + gg);

        Debug.Log(gg.GetNearestPointF(this.transform.position));
    }
}
