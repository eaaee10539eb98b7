/*
 * Declares a page whose open and close only defer to the base page class; Start and Update are
 * empty.
 */
using UnityEngine;
using Holoville.HOTween;

public class BottomIconPage : UIFramePage
{
    void Start()
    {
    }

    void Update()
    {
    }

    public override void OnOpen(string[] param)
    {
        base.OnOpen(param);
    }

    public override void OnClose()
    {
        base.OnClose();
    }
}
