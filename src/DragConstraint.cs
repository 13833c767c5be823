/*
 * Lets an object be dragged a bounded distance from its starting local position and eases it back
 * on release. Press halts any running tween and records the pointer, drag offsets from the start
 * position, and release tweens back there.
 */
using UnityEngine;

public class DragConstraint : MonoBehaviour {

    public float time = 1.0f;
    public iTween.EaseType easeType = iTween.EaseType.easeOutBack;

    /// <summary>
    /// 约束位置
    /// </summary>
    public float constraintLength = 15;

    private Vector3 m_oriPos;

    private Vector3 m_lastPos;

	void Start () {
        m_oriPos = transform.localPosition;
        // Scales the limit by world scale, e.g. 15 at lossyScale.x 2 becomes 30 pointer units.
        constraintLength *= transform.lossyScale.x;
	}

    void Reset()
    {
        var itween = gameObject.GetComponent<iTween>();
        if (itween)
            iTween.Stop(gameObject);
        var style = iTween.Hash("time", time, "position", m_oriPos, "islocal", true, "easetype", easeType);
        iTween.MoveTo(gameObject, style);
    }
	
    void OnMouseUp()
    {
        Reset();
    }

    void OnMouseDrag()
    {
        var delta = Input.mousePosition - m_lastPos;
        var magnitude = delta.magnitude;
        if (magnitude > constraintLength)
        {
            // Clamps the pointer offset to the limit but keeps its direction: (60,80) with limit
            // 30 becomes (18,24).
            delta = delta / magnitude * constraintLength;
        }
        var offset = transform.InverseTransformVector(delta) * transform.lossyScale.x;
        transform.localPosition = m_oriPos + offset;
    }
    void OnMouseDown()
    {
        var itween = gameObject.GetComponent<iTween>();
        if (itween)
            iTween.Stop(gameObject);
        m_lastPos = Input.mousePosition;
    }

    void OnPress(bool state)
    {
        if (state) {
            OnMouseDown();
        } else {
            OnMouseUp();
        }
    }

    void OnDrag()
    {
        OnMouseDrag();
    }
}
