/*
 * Passes NGUI press and drag events on this object to the m_DragEffect object as "Press" and
 * "Drag" messages, but only while enabled and active.
 */
using UnityEngine;

public class NGUIDragItem : MonoBehaviour
{
    public Transform m_DragEffect;

    private void OnPress(bool isPressed)
    {
        if (enabled && NGUITools.GetActive(gameObject) && m_DragEffect != null)
        {
            // DontRequireReceiver means no error is raised when the target has no handler for the
            // message.
            m_DragEffect.gameObject.SendMessage("Press", isPressed, SendMessageOptions.DontRequireReceiver);
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && m_DragEffect != null)
        {
            m_DragEffect.gameObject.SendMessage("Drag", delta, SendMessageOptions.DontRequireReceiver);
        }
    }
}
