/*
 * Start hooks the sibling IEListener's press callback, so each press or release calls PartEvent
 * with this object's Part and the pressed state.
 */
using UnityEngine;

public enum FigurePart
{
    Head   = 0,
    Hand   = 1,
    Chest  = 2,
    Leg    = 3,
    Belly  = 4,
    Harass = 5,
}

/// <summary>
/// 游戏物体点击事件，2d碰撞检测
/// </summary>
[RequireComponent(typeof(IEListener))]
public class FigureEvent : MonoBehaviour
{
    public delegate void PartDelegate(FigurePart part, bool state);

    public FigurePart Part;

    public PartDelegate PartEvent;

    IEListener m_Listener;
    BoxCollider2D m_Collider2d;

    void Start()
    {
        m_Collider2d = GetComponent<BoxCollider2D>();
        m_Listener = GetComponent<IEListener>();
        m_Listener.onPress = (go, state) => {
            OnPress(state);
        };
    }

    void OnEnable()
    {
        // Skipped on the first enable, since the collider is only looked up later in Start.
        if (m_Collider2d)
            m_Collider2d.enabled = true;
    }

    void OnPress(bool state)
    {
        if (PartEvent != null) {
            PartEvent(Part, state);
        }
    }
}
