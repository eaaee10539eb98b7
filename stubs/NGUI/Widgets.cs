// Stand-in for NGUI's widgets (a UI plug-in for Unity): they hold their state (text, sprite name,
// texture, colour, alpha, size, depth) and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    [SerializeField] Color mColor = Color.white;
    [SerializeField] int mWidth = 100;
    [SerializeField] int mHeight = 100;

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }
    public virtual Texture mainTexture { get; set; }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";
    public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UIBasicSprite : UIWidget
{
}

public class UISprite : UIBasicSprite
{
    [SerializeField] string mSpriteName = "";
    [SerializeField] UIAtlas mAtlas;
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }
    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;
    public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

/// <summary>An atlas knows only the names of the sprites it was given.</summary>
public class UIAtlas : MonoBehaviour
{
}

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Vector2 clipOffset { get; set; }
    /// <summary>
    /// Refresh does nothing here. In NGUI it rebuilds the panel's draw calls.
    /// </summary>
    public void Refresh() { }
}

public class UIAnchor : MonoBehaviour
{
    public GameObject container;
}
