// Stand-in for NGUI's controls (a UI plug-in for Unity): buttons, toggles, inputs, popup lists,
// sliders and scroll bars hold their values and call their onChange/onClick delegates.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour { }

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }
    public Color hover = Color.white;
    public Color pressed = Color.grey;
    public State state { get; set; }
    public Color defaultColor { get; set; } = Color.white;
}

/// <summary>A disabled button (isEnabled false) takes no click.</summary>
public class UIButton : UIButtonColor
{
    public static UIButton current;
    [SerializeField] bool mEnabled = true;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    public bool isEnabled
    {
        // Here isEnabled reads only the serialized flag and the component's enabled state; NGUI's
        // UIButton also requires an enabled collider.
        get { return mEnabled && enabled; }
        set
        {
            mEnabled = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            state = value ? State.Normal : State.Disabled;
        }
    }
}

public class UIToggle : UIWidgetContainer
{
    public static UIToggle current;
    public int group;
    public UIWidget activeSprite;
    public bool startsActive;
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool mIsActive;

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value) return;
            mIsActive = value;
            if (activeSprite != null) activeSprite.alpha = value ? 1f : 0f;
            if (value && group != 0)
                foreach (UIToggle other in FindObjectsOfType<UIToggle>())
                    if (other != this && other.group == group) other.value = false;
            UIToggle previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }

    void Awake() { if (startsActive) mIsActive = true; }
    void OnClick() { if (enabled && (!mIsActive || optionCanBeNone || group == 0)) value = !value; }
}

/// <summary>Text input: the host's set types into it (value), which calls onChange.</summary>
public class UIInput : MonoBehaviour
{
    public static UIInput current;
    public UILabel label;
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mValue = "";
    [SerializeField] string mDefaultText = "";

    public string defaultText { get { return mDefaultText; } set { mDefaultText = value; if (mValue == "" && label != null) label.text = value; } }
    public bool isSelected { get; set; }
    public string text { get { return value; } set { this.value = value; } }
    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (v == mValue) return;
            mValue = v;
            if (label != null) label.text = v == "" ? mDefaultText : v;
            UIInput previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }
    public void Submit()
    {
        UIInput previous = current;
        current = this;
        EventDelegate.Execute(onSubmit);
        current = previous;
    }
}

public class UIPopupList : UIWidgetContainer
{
    public static UIPopupList current;
    public List<string> items = new List<string>();
    public List<object> itemData = new List<object>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public UILabel textLabel;
    [SerializeField] string mSelectedItem = "";
    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            if (textLabel != null) textLabel.text = value;
            UIPopupList previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }
    public void Clear() { items.Clear(); itemData.Clear(); }
    public void AddItem(string text) { items.Add(text); itemData.Add(null); }
    public void RemoveItem(string text) { int i = items.IndexOf(text); if (i >= 0) { items.RemoveAt(i); itemData.RemoveAt(i); } }
    /// <summary>
    /// Close does nothing in this stub, whereas NGUI's UIPopupList closes its open list.
    /// </summary>
    public void Close() { }
}

public class UIProgressBar : UIWidgetContainer
{
    public static UIProgressBar current;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public int numberOfSteps;
    [SerializeField] float mValue = 1f;

    public float value
    {
        get { return numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (v == mValue) return;
            mValue = v;
            UIProgressBar previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UIProgressBar
{
}
