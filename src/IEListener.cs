/*
 * Forwards Unity mouse messages on this object's collider to optional delegates, passing the
 * object along; null callbacks are skipped.
 */
using UnityEngine;
using System.Collections;

public class IEListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public BoolDelegate onHover;
    public VoidDelegate onOver;
    public BoolDelegate onPress;
    public VoidDelegate onDrag;

    IEnumerator OnMouseDown()
    {
        // The press callback is deferred to the end of the frame the button went down, while
        // release and the other callbacks fire immediately.
        yield return new WaitForEndOfFrame();

        if (onPress != null)
        {
            onPress(gameObject, true);
        }
    }

    void OnMouseUp()
    {
        if (onPress != null)
        {
            onPress(gameObject, false);
        }
    }

    void OnMouseDrag()
    {
        if (onDrag != null)
        {
            onDrag(gameObject);
        }
    }

    void OnMouseEnter()
    {
        if (onHover != null)
        {
            onHover(gameObject, true);
        }
    }
    void OnMouseExit()
    {
        if (onHover != null)
        {
            onHover(gameObject, false);
        }
    }

    void OnMouseOver()
    {
        // Runs every frame while the pointer stays over the collider, unlike onHover, which fires
        // once on enter and once on exit.
        if (onOver != null)
        {
            onOver(gameObject);
        }
    }
}
