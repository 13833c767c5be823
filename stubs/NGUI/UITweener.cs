// Stand-in for NGUI's tweens: UITweener runs over frames after its delay, TweenAlpha fades a widget or panel, TypewriterEffect reveals a label's text.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float delay;
    public float duration = 1f;

    float m_elapsed;

    // Restarts the clock; the delay counts from here, so a delay set right after Begin still applies.
    protected void Restart()
    {
        m_elapsed = 0f;
        enabled = true;
    }

    void Update()
    {
        m_elapsed += Time.deltaTime;
        if (m_elapsed < delay) return;
        float factor = duration <= 0f ? 1f : Mathf.Clamp01((m_elapsed - delay) / duration);
        OnUpdate(factor);
        if (factor >= 1f) enabled = false;
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIRect m_rect;

    public float value
    {
        get { return Rect != null ? Rect.alpha : 1f; }
        set { if (Rect != null) Rect.alpha = value; }
    }

    UIRect Rect
    {
        get
        {
            if (m_rect == null) m_rect = GetComponent<UIRect>();
            return m_rect;
        }
    }

    protected override void OnUpdate(float factor)
    {
        value = from + (to - from) * factor;
    }

    // Fades the object's widget or panel from its current alpha to alpha over duration seconds.
    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        var tween = go.GetComponent<TweenAlpha>();
        if (tween == null) tween = go.AddComponent<TweenAlpha>();
        tween.from = tween.value;
        tween.to = alpha;
        tween.duration = duration;
        tween.delay = 0f;
        tween.Restart();
        if (duration <= 0f)
        {
            tween.value = alpha;
            tween.enabled = false;
        }
        return tween;
    }
}

// Shows the label's text charsPerSecond characters at a time, from the text it holds when it starts.
public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;

    UILabel m_label;
    string m_fullText;
    float m_shown;

    void Start()
    {
        m_label = GetComponent<UILabel>();
        if (m_label == null)
        {
            enabled = false;
            return;
        }
        m_fullText = m_label.text ?? "";
        m_label.text = "";
    }

    void Update()
    {
        if (m_label == null) return;
        m_shown += Time.deltaTime * charsPerSecond;
        int count = System.Math.Min(m_fullText.Length, (int)m_shown);
        m_label.text = m_fullText.Substring(0, count);
        if (count >= m_fullText.Length) enabled = false;
    }
}
