/*
 * Base for time-driven UI tweens. Enabling the component resets the state through OnStart, and
 * disabling it calls End. Update waits Delay seconds, then fires the optional sound once, then
 * calls the subclass's OnUpdate on every frame. It counts finished cycles of length TimeLen and
 * calls End after PlayCount cycles. Subclasses override OnStart (calling the base first), OnUpdate
 * and OnEnd, and use EvaluteT to get a normalized time that accounts for Loop and PingPong.
 */
using System;
using UnityEngine;

public class UIAnimationBase : MonoBehaviour
    {
    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }



    /// <summary>
    /// A static hook that every animation shares. The host code assigns it to play the sound for
    /// AudioId.
    /// </summary>
    public static Action<int> AudioFunc;

    public float TimeLen = 1f;
    public float Delay = 0;
    public Vector3 To = Vector3.one;
    public Vector3 From = Vector3.zero;
    public AnimationCurve Curve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));
    public Style PlayStyle = Style.Once;
    public int PlayCount = 1;

    public int AudioId = 0;


    protected bool m_start;
    protected float m_elapseTime;
    protected bool m_isDelayTime;
    protected int m_count;

    void OnEnable()
        {

        OnStart();
        }


    void OnDisable()
        {
        End();

        }


    void Update()
        {
        if (!m_start) return;
        m_elapseTime += Time.deltaTime;

        // Until Delay seconds have passed, nothing is drawn, so subclasses show whatever OnStart
        // set.
        if (m_isDelayTime && Delay > m_elapseTime) return;

        // m_isDelayTime is cleared right after this, so the sound plays only on the first frame
        // after the delay, and only when AudioId is positive.
        if (m_isDelayTime && AudioId > 0 && AudioFunc != null) AudioFunc(AudioId);
        m_isDelayTime = false;


        OnUpdate();

        // m_count starts at 1, so cycle n ends when t reaches n. With TimeLen 1, Delay 0.5 and
        // PlayCount 2, End runs when the elapsed time reaches 2.5. OnUpdate has already drawn that
        // last frame.
        var t = (m_elapseTime - Delay) / TimeLen;
        if (t >= m_count)
            {
            if (PlayCount <= m_count) End();
            m_count++;
            }
        }


    public virtual void OnStart()
        {
        m_start = true;
        m_elapseTime = 0;
        // Starting at 1 means the first cycle-end check happens when t reaches 1, not 0.
        m_count = 1;
        m_isDelayTime = true;
        }

    protected virtual  void OnUpdate()
        {
        }

    protected virtual void OnEnd()
        {
        }

    public void End()
        {
        m_start = false;

        OnEnd();


        }


    /// <summary>
    /// For Loop, t is shifted back by the completed cycles; t 1.3 with m_count 2 gives 0.3. For
    /// PingPong, even cycles run backward, so the same values give 0.7. For Once, t is returned as
    /// it is.
    /// </summary>
    protected float EvaluteT()
        {
        float t = (m_elapseTime - Delay) / TimeLen;
        if (t > 1f)
            {
            if (PlayStyle == Style.Loop)
                {
                return t - (m_count - 1);
                }

            if (PlayStyle == Style.PingPong)
                {
                if (m_count % 2 > 0) return t - (m_count - 1);
                else return 1f - (t - (m_count - 1));
                }
            }
        return t;
        }
    }
