// Stand-in for NGUI's controls and input: UIEventListener, UICamera, UIRoot, UISlider, UIScrollBar and the layout and input components the parts only reference.
using UnityEngine;

// Turns the NGUI messages sent to its object into its delegates.
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    public VoidDelegate onClick;
    public BoolDelegate onPress;
    public BoolDelegate onHover;
    public VectorDelegate onDrag;

    public static UIEventListener Get(GameObject go)
    {
        var listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }

    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
    void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
    void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
}

// The event source; a host or test sets lastWorldPosition and currentTouch before it sends a message.
public class UICamera : MonoBehaviour
{
    public enum ClickNotification
    {
        None,
        Always,
        BasedOnDelta,
    }

    public class MouseOrTouch
    {
        public ClickNotification clickNotification = ClickNotification.Always;
    }

    public static Vector3 lastWorldPosition;
    public static MouseOrTouch currentTouch = new MouseOrTouch();
}

public class UIRoot : MonoBehaviour
{
    public enum Scaling
    {
        PixelPerfect,
        FixedSize,
        FixedSizeOnMobiles,
    }

    public Scaling scalingStyle = Scaling.PixelPerfect;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    // Virtual units per screen pixel: the fixed height over the screen height, or the screen height
    // kept within the minimum and maximum when pixel perfect.
    public float pixelSizeAdjustment
    {
        get
        {
            int screen = Screen.height;
            if (screen <= 0) return 1f;
            int active = scalingStyle == Scaling.PixelPerfect
                ? System.Math.Max(minimumHeight, System.Math.Min(maximumHeight, screen))
                : manualHeight;
            return (float)active / screen;
        }
    }
}

public class UISlider : MonoBehaviour
{
    [SerializeField] float m_value = 1f;

    public float value
    {
        get { return m_value; }
        set { m_value = Mathf.Clamp01(value); }
    }
}

public class UIScrollBar : UISlider
{
    [SerializeField] float m_barSize = 1f;

    public float barSize
    {
        get { return m_barSize; }
        set { m_barSize = Mathf.Clamp01(value); }
    }
}

public class UIToggle : MonoBehaviour { }

public class UIInput : MonoBehaviour { }

public class UIPopupList : MonoBehaviour { }

public class UIGrid : MonoBehaviour { }

public class UITable : MonoBehaviour { }

public class UIAnchor : MonoBehaviour { }
