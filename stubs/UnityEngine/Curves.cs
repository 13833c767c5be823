// Stand-in for Unity's AnimationCurve and Keyframe: keys with tangents, evaluated by cubic Hermite interpolation.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        float m_time;
        float m_value;
        float m_inTangent;
        float m_outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_time = time;
            m_value = value;
            m_inTangent = inTangent;
            m_outTangent = outTangent;
        }

        public float time { get { return m_time; } set { m_time = value; } }
        public float value { get { return m_value; } set { m_value = value; } }
        public float inTangent { get { return m_inTangent; } set { m_inTangent = value; } }
        public float outTangent { get { return m_outTangent; } set { m_outTangent = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // Kept sorted by time, as Unity does.
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_keys.Clone(); }
            set
            {
                m_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        // Outside the keys the curve holds the first or last value.
        public float Evaluate(float time)
        {
            int n = m_keys.Length;
            if (n == 0)
                return 0f;
            // Outside the keys this stub always clamps, unlike Unity, whose preWrapMode and
            // postWrapMode can also loop or ping-pong the curve.
            if (time <= m_keys[0].time)
                return m_keys[0].value;
            if (time >= m_keys[n - 1].time)
                return m_keys[n - 1].value;

            int i = 1;
            while (m_keys[i].time < time)
                i++;
            Keyframe k0 = m_keys[i - 1], k1 = m_keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
                return k1.value;
            // A tangent of infinity makes the segment a step that holds the left value.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;

            // This stub always uses unweighted Hermite tangents, unlike Unity, whose keys can also
            // carry tangent weights.
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
