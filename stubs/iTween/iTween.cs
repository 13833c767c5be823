// Stand-in for the iTween plug-in: each tween is an iTween component on its target that runs over frames, then sends oncomplete and removes itself.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeOutExpo,
        easeInBack,
        easeOutBack,
    }

    enum Kind { Audio, Scale, Move }

    Kind m_kind;
    Hashtable m_args;
    float m_time = 1f;
    float m_delay;
    EaseType m_ease = EaseType.easeOutExpo;
    bool m_local;
    bool m_begun;
    bool m_done;
    float m_elapsed;
    Vector3 m_from, m_to;
    AudioSource m_source;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        // This stub silently drops an odd last argument, while iTween's Hash logs an error and
        // returns null.
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void AudioTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Audio); }

    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale); }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }

    public static void Stop(GameObject target)
    {
        foreach (var tween in target.GetComponents<iTween>())
        {
            tween.m_done = true;
            Destroy(tween);
        }
    }

    // A new tween of a kind replaces a running one of the same kind on the target.
    static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        foreach (var old in target.GetComponents<iTween>())
        {
            if (old.m_kind == kind && !old.m_done)
            {
                old.m_done = true;
                Destroy(old);
            }
        }
        var tween = target.AddComponent<iTween>();
        tween.m_kind = kind;
        tween.m_args = args;
        // This stub reads only time, delay, easetype and islocal, so iTween keys such as speed and
        // looptype have no effect.
        if (args.Contains("time")) tween.m_time = Convert.ToSingle(args["time"]);
        if (args.Contains("delay")) tween.m_delay = Convert.ToSingle(args["delay"]);
        // iTween also accepts the ease as a string name, which fails this cast in this stub.
        if (args.Contains("easetype")) tween.m_ease = (EaseType)args["easetype"];
        if (args.Contains("islocal")) tween.m_local = (bool)args["islocal"];
    }

    // Start values are taken when the delay is over, as the target is then.
    void Begin()
    {
        switch (m_kind)
        {
            case Kind.Audio:
                m_source = m_args.Contains("audiosource") ? (AudioSource)m_args["audiosource"] : GetComponent<AudioSource>();
                if (m_source != null) m_from.x = m_source.volume;
                m_to.x = m_args.Contains("volume") ? Convert.ToSingle(m_args["volume"]) : m_from.x;
                break;
            case Kind.Scale:
                m_from = transform.localScale;
                m_to = m_args.Contains("scale") ? (Vector3)m_args["scale"] : m_from;
                break;
            case Kind.Move:
                m_from = m_local ? transform.localPosition : transform.position;
                m_to = m_args.Contains("position") ? (Vector3)m_args["position"] : m_from;
                break;
        }
        m_begun = true;
    }

    void Update()
    {
        if (m_done) return;
        if (!m_begun)
        {
            m_delay -= Time.deltaTime;
            if (m_delay > 0f) return;
            Begin();
        }
        m_elapsed += Time.deltaTime;
        float t = m_time <= 0f ? 1f : Mathf.Clamp01(m_elapsed / m_time);
        object value = Apply(Ease(m_ease, t));
        if (m_args.Contains("onupdate"))
            Callback("onupdate", m_args.Contains("onupdateparams") ? m_args["onupdateparams"] : value);
        if (t < 1f) return;
        m_done = true;
        if (m_args.Contains("oncomplete"))
            Callback("oncomplete", m_args["oncompleteparams"]);
        Destroy(this);
    }

    object Apply(float k)
    {
        var v = m_from + (m_to - m_from) * k;
        switch (m_kind)
        {
            case Kind.Audio:
                if (m_source != null) m_source.volume = v.x;
                return v.x;
            case Kind.Scale:
                transform.localScale = v;
                break;
            default:
                if (m_local) transform.localPosition = v;
                else transform.position = v;
                break;
        }
        return v;
    }

    void Callback(string kind, object param)
    {
        var target = m_args[kind + "target"] as GameObject ?? gameObject;
        target.SendMessage((string)m_args[kind], param, SendMessageOptions.DontRequireReceiver);
    }

    static float Ease(EaseType ease, float t)
    {
        const float s = 1.70158f;
        switch (ease)
        {
            case EaseType.linear: return t;
            case EaseType.easeInBack: return t * t * ((s + 1f) * t - s);
            case EaseType.easeOutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
            default: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
        }
    }
}
