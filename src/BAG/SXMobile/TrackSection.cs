using FluffyUnderware.Curvy;

namespace BAG.SXMobile
{
    /// <summary>
    /// One spline piece of the track.
    /// </summary>
    public class TrackSection
    {
        public CurvySpline Spline;
    }
}
