// Stand-in for UnityEngine.AnimationCurve: the maths Unity does, run on .NET.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Keys sorted by time; between two keys the curve is the cubic Hermite spline through
    // their values with the first key's outTangent and the second key's inTangent. Before
    // the first key and after the last the curve holds the end value.
    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys = new List<Keyframe>();
                if (value == null) return;
                for (int i = 0; i < value.Length; i++)
                {
                    InsertSorted(value[i]);
                }
            }
        }

        public int length
        {
            get { return m_Keys.Count; }
        }

        public Keyframe this[int index]
        {
            get { return m_Keys[index]; }
        }

        // Keeps the keys in time order; keys at equal times stay in the order they came.
        int InsertSorted(Keyframe key)
        {
            int index = m_Keys.Count;
            while (index > 0 && m_Keys[index - 1].time > key.time) index--;
            m_Keys.Insert(index, key);
            return index;
        }

        int IndexOfTime(float time)
        {
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (m_Keys[i].time == time) return i;
            }
            return -1;
        }

        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0) return 0f;
            Keyframe first = m_Keys[0];
            Keyframe last = m_Keys[count - 1];
            // Outside the keys this curve always holds its end values. Unity's AnimationCurve also
            // has preWrapMode and postWrapMode, which can make it loop or ping-pong there; this
            // stub has neither.
            if (count == 1 || time <= first.time) return first.value;
            if (time >= last.time) return last.value;

            int i = 0;
            while (i < count - 2 && time >= m_Keys[i + 1].time) i++;
            Keyframe k0 = m_Keys[i];
            Keyframe k1 = m_Keys[i + 1];

            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            float m0 = k0.outTangent;
            float m1 = k1.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;

            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            // Only the plain Hermite form is used. Unity also supports weighted tangents, but this
            // stub's Keyframe has no weights to carry them.
            return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
        }

        // Adds a key with smooth tangents; returns its index, or -1 if a key already has that time.
        public int AddKey(float time, float value)
        {
            if (IndexOfTime(time) >= 0) return -1;
            int index = InsertSorted(new Keyframe(time, value));
            float tangent = SmoothTangentAt(index);
            Keyframe key = m_Keys[index];
            key.inTangent = tangent;
            key.outTangent = tangent;
            m_Keys[index] = key;
            return index;
        }

        public int AddKey(Keyframe key)
        {
            if (IndexOfTime(key.time) >= 0) return -1;
            return InsertSorted(key);
        }

        public int MoveKey(int index, Keyframe key)
        {
            m_Keys.RemoveAt(index);
            // This stub deletes any other key already at the new time. Unity's documented MoveKey
            // keeps that key and puts the moved key at its old index's time instead.
            int other = IndexOfTime(key.time);
            if (other >= 0) m_Keys.RemoveAt(other);
            return InsertSorted(key);
        }

        public void RemoveKey(int index)
        {
            m_Keys.RemoveAt(index);
        }

        public void ClearKeys()
        {
            m_Keys.Clear();
        }

        // Gives the key at index the same in and out slope, the mean of the slopes to its neighbours
        // (flat at the ends).
        public void SmoothTangents(int index, float weight)
        {
            // The weight argument is ignored in this stub, unlike Unity, which applies it when
            // smoothing the tangents.
            float tangent = SmoothTangentAt(index);
            Keyframe key = m_Keys[index];
            key.inTangent = tangent;
            key.outTangent = tangent;
            m_Keys[index] = key;
        }

        float SmoothTangentAt(int index)
        {
            if (index <= 0 || index >= m_Keys.Count - 1) return 0f;
            Keyframe prev = m_Keys[index - 1];
            Keyframe key = m_Keys[index];
            Keyframe next = m_Keys[index + 1];
            float slopeIn = key.time > prev.time ? (key.value - prev.value) / (key.time - prev.time) : 0f;
            float slopeOut = next.time > key.time ? (next.value - key.value) / (next.time - key.time) : 0f;
            return (slopeIn + slopeOut) * 0.5f;
        }

        // A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, slope),
                new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        // An S-curve from (timeStart, valueStart) to (timeEnd, valueEnd) with flat ends.
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, 0f),
                new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return Linear(timeStart, value, timeEnd, value);
        }

        public override bool Equals(object o)
        {
            return Equals(o as AnimationCurve);
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (other.m_Keys.Count != m_Keys.Count) return false;
            for (int i = 0; i < m_Keys.Count; i++)
            {
                Keyframe a = m_Keys[i];
                Keyframe b = other.m_Keys[i];
                if (a.time != b.time || a.value != b.value || a.inTangent != b.inTangent || a.outTangent != b.outTangent) return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int h = m_Keys.Count;
            for (int i = 0; i < m_Keys.Count; i++)
            {
                h = h * 397 ^ m_Keys[i].time.GetHashCode();
                h = h * 397 ^ m_Keys[i].value.GetHashCode();
            }
            return h;
        }
    }
}
