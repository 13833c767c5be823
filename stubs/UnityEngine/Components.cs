// Stand-in for Unity's Renderer, MeshRenderer, Camera, AudioSource (plays for its clip's length in game time),
// AudioListener, BoxCollider2D, LightProbes and RenderSettings: state only, nothing is drawn or heard.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; } = new Material[0];
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
    }

    public class LightProbes : Object
    {
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential,
        ExponentialSquared,
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        bool m_playing;
        float m_endTime;
        float m_oneShotEnd = float.MinValue;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        // True while Play's clip runs (for ever when looping) or a one-shot has time left, in game time.
        public bool isPlaying
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy)
                    return false;
                return (m_playing && (loop || Time.time < m_endTime)) || Time.time < m_oneShotEnd;
            }
        }

        public void Play()
        {
            m_playing = clip != null;
            m_endTime = Time.time + (clip != null ? clip.length : 0f);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        /// <summary>
        /// volumeScale is ignored here; Unity scales the one-shot's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
                m_oneShotEnd = Mathf.Max(m_oneShotEnd, Time.time + clip.length);
        }

        public void Pause()
        {
            m_playing = false;
        }

        public void Stop()
        {
            m_playing = false;
            m_oneShotEnd = float.MinValue;
        }
    }
}
