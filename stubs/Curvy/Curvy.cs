// Stand-in for the Curvy spline plugin (FluffyUnderware.Curvy 2.x): a small working replacement. A spline is the chain
// of its CurvySplineSegment children (straight or Catmull-Rom); a SplineController moves its transform along it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace FluffyUnderware.Curvy
{
    public enum CurvyInterpolation { Linear, CatmullRom }

    /// <summary>Base class of control-point metadata components (they sit on the control point's GameObject).</summary>
    public abstract class CurvyMetadataBase : MonoBehaviour { }

    public class CurvySplineMoveEventArgs : EventArgs
    {
        public CurvySplineSegment ControlPoint { get; private set; }
        public CurvySplineMoveEventArgs(CurvySplineSegment controlPoint) { ControlPoint = controlPoint; }
    }

    public class CurvySplineMoveEvent : UnityEvent<CurvySplineMoveEventArgs> { }

    /// <summary>A control point, and the segment from it to the next control point.</summary>
    public class CurvySplineSegment : MonoBehaviour
    {
        public T GetMetadata<T>() where T : Component
        {
            return GetComponent<T>();
        }

        /// <summary>The local F (0..1) of the point of this segment nearest to the given point.</summary>
        public float GetNearestPointF(Vector3 point)
        {
            CurvySpline spline = transform.parent != null ? transform.parent.GetComponent<CurvySpline>() : null;
            if (spline == null) return 0;
            CurvySpline.Shape shape = spline.Build();
            int index = shape.ControlPoints.IndexOf(this);
            if (index < 0 || index >= shape.SegmentCount) return 0;
            float best = 0, bestDistance = float.MaxValue;
            for (int k = 0; k <= CurvySpline.Steps; k++)
            {
                float f = k / (float)CurvySpline.Steps;
                float distance = (shape.Point(index, f) - point).sqrMagnitude;
                if (distance < bestDistance) { bestDistance = distance; best = f; }
            }
            return best;
        }
    }

    public class CurvySpline : MonoBehaviour
    {
        internal const int Steps = 16;
        public CurvyInterpolation Interpolation = CurvyInterpolation.CatmullRom;

        /// <summary>The control points, in child order.</summary>
        public List<CurvySplineSegment> ControlPoints
        {
            get
            {
                var list = new List<CurvySplineSegment>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    CurvySplineSegment cp = transform.GetChild(i).GetComponent<CurvySplineSegment>();
                    if (cp != null) list.Add(cp);
                }
                return list;
            }
        }

        public float Length { get { return Build().Length; } }

        public Vector3 Interpolate(float tf)
        {
            Shape shape = Build();
            if (shape.Points.Length == 0) return transform.position;
            if (shape.SegmentCount == 0) return shape.Points[0];
            int segment; float f;
            shape.Split(tf, out segment, out f);
            return shape.Point(segment, f);
        }

        public CurvySplineSegment TFToSegment(float tf)
        {
            Shape shape = Build();
            if (shape.SegmentCount == 0) return shape.ControlPoints.Count > 0 ? shape.ControlPoints[0] : null;
            int segment; float f;
            shape.Split(tf, out segment, out f);
            return shape.ControlPoints[segment];
        }

        public float DistanceToTF(float distance)
        {
            return Build().DistanceToTF(distance);
        }

        internal Shape Build()
        {
            return new Shape(ControlPoints, Interpolation);
        }

        /// <summary>The spline's geometry at one moment: control point positions and their distances along it.</summary>
        internal class Shape
        {
            public readonly List<CurvySplineSegment> ControlPoints;
            public readonly Vector3[] Points;
            public readonly float[] Distances;
            readonly CurvyInterpolation interpolation;

            public Shape(List<CurvySplineSegment> controlPoints, CurvyInterpolation interpolation)
            {
                ControlPoints = controlPoints;
                this.interpolation = interpolation;
                Points = new Vector3[controlPoints.Count];
                for (int i = 0; i < Points.Length; i++) Points[i] = controlPoints[i].transform.position;
                Distances = new float[Points.Length];
                for (int i = 1; i < Points.Length; i++)
                {
                    float length = 0;
                    for (int k = 1; k <= Steps; k++) length += (Point(i - 1, k / (float)Steps) - Point(i - 1, (k - 1) / (float)Steps)).magnitude;
                    Distances[i] = Distances[i - 1] + length;
                }
            }

            public int SegmentCount { get { return Math.Max(Points.Length - 1, 0); } }
            public float Length { get { return Points.Length == 0 ? 0 : Distances[Points.Length - 1]; } }

            public Vector3 Point(int segment, float f)
            {
                Vector3 p1 = Points[segment], p2 = Points[segment + 1];
                if (interpolation == CurvyInterpolation.Linear) return Vector3.Lerp(p1, p2, f);
                Vector3 p0 = Points[Math.Max(segment - 1, 0)], p3 = Points[Math.Min(segment + 2, Points.Length - 1)];
                return (p1 * 2f + (p2 - p0) * f + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * (f * f) + (p1 * 3f - p0 - p2 * 3f + p3) * (f * f * f)) * 0.5f;
            }

            public void Split(float tf, out int segment, out float f)
            {
                float x = Mathf.Clamp01(tf) * SegmentCount;
                segment = Math.Min((int)Math.Floor(x), SegmentCount - 1);
                f = x - segment;
            }

            public float DistanceToTF(float distance)
            {
                if (SegmentCount == 0 || Length <= 0) return 0;
                distance = Mathf.Clamp(distance, 0, Length);
                int segment = 0;
                while (segment < SegmentCount - 1 && distance > Distances[segment + 1]) segment++;
                float rest = distance - Distances[segment], covered = 0, f = 1;
                for (int k = 1; k <= Steps; k++)
                {
                    float step = (Point(segment, k / (float)Steps) - Point(segment, (k - 1) / (float)Steps)).magnitude;
                    if (covered + step >= rest) { f = (k - 1 + (step > 0 ? (rest - covered) / step : 0)) / Steps; break; }
                    covered += step;
                }
                return (segment + f) / SegmentCount;
            }

            public Vector3 PointAtDistance(float distance)
            {
                if (Points.Length == 0) return Vector3.zero;
                if (SegmentCount == 0) return Points[0];
                int segment; float f;
                Split(DistanceToTF(distance), out segment, out f);
                return Point(segment, f);
            }
        }
    }
}

namespace FluffyUnderware.Curvy.Controllers
{
    /// <summary>Moves its transform along Spline: Position is the distance along it (world units), Speed in units per second.</summary>
    public class SplineController : MonoBehaviour
    {
        public CurvySplineMoveEvent OnControlPointReached = new CurvySplineMoveEvent();
        public CurvySplineMoveEvent OnEndReached = new CurvySplineMoveEvent();

        float position;
        bool initialized;

        public CurvySpline Spline { get; set; }
        public float Position
        {
            get { return position; }
            set { position = Spline == null ? Mathf.Max(0, value) : Mathf.Clamp(value, 0, Spline.Length); }
        }
        public float Speed { get; set; }
        public float AbsSpeed { get { return Mathf.Abs(Speed); } }
        public bool IsPlaying { get; private set; }
        public Vector3 ProjectPlaneNormal { get; set; }

        public virtual void Play()
        {
            IsPlaying = true;
        }

        public float GetTF(float position)
        {
            return Spline == null ? 0 : Spline.DistanceToTF(position);
        }

        protected virtual void UserAfterInit() { }
        protected virtual void UserAfterUpdate() { }

        protected virtual void Start()
        {
            TryInit();
        }

        protected virtual void Update()
        {
            if (!TryInit()) return;
            CurvySpline spline = Spline;
            CurvySpline.Shape shape = spline.Build();
            float old = position;
            if (IsPlaying) position = Mathf.Clamp(old + Speed * Time.deltaTime, 0, shape.Length);
            Place(shape);
            if (IsPlaying)
            {
                bool end = Speed > 0 && position >= shape.Length;
                int last = shape.Points.Length - 1;
                for (int i = 0; i <= last && Spline == spline; i++)
                {
                    float d = shape.Distances[i];
                    if ((d >= old && d < position) || (end && i == last && d > old))
                        OnControlPointReached.Invoke(new CurvySplineMoveEventArgs(shape.ControlPoints[i]));
                }
                if (end && Spline == spline)
                {
                    IsPlaying = false;
                    OnEndReached.Invoke(new CurvySplineMoveEventArgs(last >= 0 ? shape.ControlPoints[last] : null));
                }
            }
            UserAfterUpdate();
        }

        bool TryInit()
        {
            if (initialized) return true;
            if (Spline == null) return false;
            initialized = true;
            Place(Spline.Build());
            UserAfterInit();
            return true;
        }

        void Place(CurvySpline.Shape shape)
        {
            if (shape.Points.Length == 0) return;
            transform.position = shape.PointAtDistance(position);
            Vector3 direction = shape.PointAtDistance(Mathf.Min(position + 0.5f, shape.Length)) - shape.PointAtDistance(Mathf.Max(position - 0.5f, 0));
            if (direction.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
    }
}
