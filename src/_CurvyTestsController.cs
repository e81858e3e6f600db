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
        float tf = GetTF(this.Position);
        CurvySplineSegment segment = Spline.TFToSegment(tf);
        Debug.Log("Segment: " + segment);

        Debug.Log(segment.GetNearestPointF(this.transform.position));
    }
}
