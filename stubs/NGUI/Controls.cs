// Stand-in for NGUI's controls (a UI plug-in for Unity): buttons, toggles, inputs, popup lists,
// sliders and scroll bars hold their values and call their onChange/onClick delegates.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour { }

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }
    public GameObject tweenTarget;
    public Color hover = Color.white;
    public Color pressed = Color.grey;
    public Color disabledColor = Color.grey;
    public float duration = 0.2f;
    public State state { get; set; }
    public Color defaultColor { get; set; } = Color.white;
    public void ResetDefaultColor() { }
    public virtual void SetState(State s, bool instant) { state = s; }
}

/// <summary>A disabled button (isEnabled false) takes no click.</summary>
public class UIButton : UIButtonColor
{
    public static UIButton current;
    [SerializeField] bool mEnabled = true;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public bool dragHighlight;
    public string hoverSprite, pressedSprite, disabledSprite;
    [SerializeField] string mNormalSprite = "";

    public bool isEnabled
    {
        get { return mEnabled && enabled; }
        set
        {
            mEnabled = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            state = value ? State.Normal : State.Disabled;
        }
    }
    public string normalSprite
    {
        get { return mNormalSprite; }
        set
        {
            mNormalSprite = value;
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null) sprite.spriteName = value;
        }
    }
}

public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite = "", hoverSprite = "", pressedSprite = "", disabledSprite = "";
    public bool isEnabled { get; set; } = true;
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
    public bool isChecked { get { return value; } set { this.value = value; } }

    void Awake() { if (startsActive) mIsActive = true; }
    void OnClick() { if (enabled && (!mIsActive || optionCanBeNone || group == 0)) value = !value; }
}

/// <summary>Text input: the host's set types into it (value), which calls onChange.</summary>
public class UIInput : MonoBehaviour
{
    public enum InputType { Standard, AutoCorrect, Password }
    public enum Validation { None, Integer, Float, Alphanumeric, Username, Name }
    public enum KeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public static UIInput current;
    public static UIInput selection;
    public UILabel label;
    public InputType inputType;
    public Validation validation;
    public KeyboardType keyboardType;
    public int characterLimit;
    public string savedAs = "";
    public Color activeTextColor = Color.white;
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
    public void RemoveFocus() { isSelected = false; }
    public void UpdateLabel() { if (label != null) label.text = mValue == "" ? mDefaultText : mValue; }
}

public class UIPopupList : UIWidgetContainer
{
    public static UIPopupList current;
    public List<string> items = new List<string>();
    public List<object> itemData = new List<object>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public UILabel textLabel;
    public UIAtlas atlas;
    [SerializeField] string mSelectedItem = "";

    public bool isOpen { get { return false; } }
    public object data { get { int i = items.IndexOf(mSelectedItem); return i >= 0 && i < itemData.Count ? itemData[i] : null; } }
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
    public string selection { get { return value; } set { this.value = value; } }
    public void Clear() { items.Clear(); itemData.Clear(); }
    public void AddItem(string text) { items.Add(text); itemData.Add(null); }
    public void AddItem(string text, object data) { items.Add(text); itemData.Add(data); }
    public void RemoveItem(string text) { int i = items.IndexOf(text); if (i >= 0) { items.RemoveAt(i); itemData.RemoveAt(i); } }
    public void Close() { }
}

public class UIProgressBar : UIWidgetContainer
{
    public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
    public static UIProgressBar current;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public int numberOfSteps;
    public FillDirection fillDirection;
    public UIWidget foregroundWidget;
    public UIWidget backgroundWidget;
    public UIWidget thumb;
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
    public float alpha { get; set; } = 1f;
    public void ForceUpdate() { }
}

public class UISlider : UIProgressBar
{
    public float sliderValue { get { return value; } set { this.value = value; } }
}

public class UIScrollBar : UIProgressBar
{
    [SerializeField] float mSize = 1f;
    public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }
    public float scrollValue { get { return value; } set { this.value = value; } }
}
