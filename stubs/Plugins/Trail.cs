// Stand-in for the PigeonCoopToolkit "Better Trails" Trail component: nothing is drawn; it keeps
// the Emit switch and, while emitting, records the points the trail would pass through.
using System.Collections.Generic;
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public class Trail : MonoBehaviour
    {
        public bool Emit = true;

        // A new point is recorded once the object has moved this far from the last one.
        public float MinVertexDistance = 0.1f;
        public int MaxNumberOfPoints = 50;

        private readonly List<Vector3> points = new List<Vector3>();

        public List<Vector3> Points
        {
            get { return points; }
        }

        /// <summary>
        /// Drops every recorded point and sets Emit to emitState.
        /// </summary>
        public void ClearSystem(bool emitState)
        {
            points.Clear();
            Emit = emitState;
        }

        void LateUpdate()
        {
            if (!Emit)
            {
                return;
            }
            Vector3 position = transform.position;
            if (points.Count == 0 || (position - points[points.Count - 1]).magnitude >= MinVertexDistance)
            {
                points.Add(position);
                if (points.Count > MaxNumberOfPoints)
                {
                    points.RemoveAt(0);
                }
            }
        }
    }
}
