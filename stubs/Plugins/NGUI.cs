// Stand-in for NGUI: the widgets, panels, anchors, slider and button message components that the game
// uses, with no drawing; a tap comes in through UICamera.StandInTap, as UICamera would deliver it.
using System.Globalization;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
    public int depth;

    public float alpha { get { return color.a; } set { color.a = value; } }

    protected static string F(float v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }
    protected string Tint() { return (enabled ? "" : "hidden ") + "color " + F(color.r) + "," + F(color.g) + "," + F(color.b) + " alpha " + F(color.a); }
    public override string StandInState() { return "widget " + Tint(); }
}

public class UISprite : UIWidget
{
    public string spriteName = "";
    public float fillAmount = 1f;
    public override string StandInState() { return "sprite " + spriteName + " " + Tint() + " fill " + F(fillAmount); }
}

public class UILabel : UIWidget
{
    public string text = "";
    public override string StandInState() { return "label \"" + text + "\" " + Tint(); }
}

public class UITexture : UIWidget
{
    public Material material;
    [SerializeField] Texture mTexture;

    public Texture mainTexture
    {
        get { return mTexture != null ? mTexture : material != null ? material.mainTexture : null; }
        set { mTexture = value; }
    }

    public override string StandInState()
    {
        Texture t = mainTexture;
        if (t == null) return "texture none " + Tint();
        Texture2D t2 = t as Texture2D;
        string first = t2 != null && t.width > 0 && t.height > 0 ? " " + ((Color32)t2.GetPixel(0, 0)).ToHex() : "";
        return "texture " + t.width + "x" + t.height + first + " " + Tint();
    }
}

public class UIPanel : MonoBehaviour
{
    public Vector4 clipRange;
}

/// <summary>
/// Only stores relativeOffset; NGUI's UIAnchor also places its object at the chosen side or corner
/// of the screen or container, shifted by that offset.
/// </summary>
public class UIAnchor : MonoBehaviour
{
    public Vector2 relativeOffset;
}

public class UIStretch : MonoBehaviour
{
    public enum Style { None, Horizontal, Vertical, Both, BasedOnHeight, FillKeepingRatio, FitInternalKeepingRatio }
    public Style style = Style.None;
}

public class UISlider : MonoBehaviour
{
    [SerializeField] float mValue = 1f;
    /// <summary>
    /// Setting value here only clamps it to 0..1, so 1.4 becomes 1; NGUI's slider also moves its
    /// foreground or thumb and runs its onChange delegates when the value changes.
    /// </summary>
    public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
    public override string StandInState() { return "slider " + value.ToString("0.###", CultureInfo.InvariantCulture); }
}

public class UIButton : MonoBehaviour
{
}

// Sends functionName to target (its own object when unset) on the chosen trigger, with this object as argument.
public class UIButtonMessage : MonoBehaviour
{
    /// <summary>
    /// With no OnHover handler here, the OnMouseOver and OnMouseOut triggers never send; NGUI's
    /// UIButtonMessage sends on them when the pointer enters or leaves.
    /// </summary>
    public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;
    public bool includeChildren;

    void OnClick() { if (enabled && trigger == Trigger.OnClick) Send(); }
    void OnDoubleClick() { if (enabled && trigger == Trigger.OnDoubleClick) Send(); }
    void OnPress(bool isPressed)
    {
        if (enabled && (isPressed && trigger == Trigger.OnPress || !isPressed && trigger == Trigger.OnRelease)) Send();
    }

    void Send()
    {
        if (string.IsNullOrEmpty(functionName)) return;
        GameObject to = target != null ? target : gameObject;
        if (!includeChildren) { to.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver); return; }
        foreach (Transform t in to.GetComponentsInChildren<Transform>())
            t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

public class UICamera : MonoBehaviour
{
    // The camera of the first active, enabled UICamera.
    public static Camera mainCamera
    {
        get
        {
            foreach (UICamera c in FindObjectsOfType(typeof(UICamera)))
                if (c.enabled && c.GetComponent<Camera>() != null) return c.GetComponent<Camera>();
            return null;
        }
    }

    // A finger pressed and lifted on the object: OnPress(true), OnPress(false), OnClick. Like NGUI's
    // raycast, it reaches only an active object whose collider (if it has one) is enabled.
    public static void StandInTap(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return;
        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled) return;
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
    }
}
