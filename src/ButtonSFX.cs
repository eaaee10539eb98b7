/*
 * Plays a fixed system sound for each kind of button action through SystemSFX. Callers reach it
 * through the static ins, which the first instance to wake sets and later instances leave
 * unchanged.
 */
using UnityEngine;

public class ButtonSFX : MonoBehaviour {
    public static ButtonSFX ins;
    // Use this for initialization
    void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }
    /// <summary>
    /// Open and Click play the same clip, and so do Close and Switch.
    /// </summary>
    public void Open()
    {
        SystemSFX.GetInstance().Play("SFX/System/add");
    }
    public void Close()
    {
        SystemSFX.GetInstance().Play("SFX/System/click");
    }
    public void Click()
    {
        SystemSFX.GetInstance().Play("SFX/System/add");
    }
    public void Ok()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");
    }
    public void Cancel()
    {
        SystemSFX.GetInstance().Play("SFX/System/cancel");
    }
    public void Switch()
    {
        SystemSFX.GetInstance().Play("SFX/System/click");
    }
}
