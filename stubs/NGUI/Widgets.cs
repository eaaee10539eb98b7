// Stand-in for NGUI's widgets (a UI plug-in for Unity): they hold their state (text, sprite name,
// texture, colour, alpha, size, depth) and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
    public virtual float finalAlpha { get { return alpha; } }
    public void UpdateAnchors() { }
    public void ResetAnchors() { }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] Color mColor = Color.white;
    [SerializeField] int mWidth = 100;
    [SerializeField] int mHeight = 100;
    [SerializeField] int mDepth;
    [SerializeField] Pivot mPivot = Pivot.Center;

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }
    public bool isVisible { get { return enabled && gameObject.activeInHierarchy && alpha > 0.001f; } }
    public UIPanel panel { get { return GetComponentInParent<UIPanel>(); } }
    public virtual Material material { get; set; }
    public virtual Texture mainTexture { get; set; }
    public void SetDimensions(int w, int h) { mWidth = w; mHeight = h; }
    public void MarkAsChanged() { }
    public virtual void MakePixelPerfect() { }
    public void ResizeCollider() { }
    public void SetRect(float x, float y, float w, float h) { mWidth = (int)w; mHeight = (int)h; }
}

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    public enum Effect { None, Shadow, Outline }

    [SerializeField] string mText = "";
    public string text { get { return mText; } set { mText = value ?? ""; } }
    public int fontSize { get; set; } = 16;
    public Overflow overflowMethod { get; set; }
    public Effect effectStyle { get; set; }
    public Color effectColor { get; set; } = Color.black;
    public bool supportEncoding { get; set; } = true;
    public int maxLineCount { get; set; }
    public int spacingY { get; set; }
    public NGUIText.Alignment alignment { get; set; }
    public string processedText { get { return mText; } }
    public Vector2 printedSize { get { return new Vector2(mText.Length * fontSize, fontSize); } }
    public UIFont bitmapFont { get; set; }
    public Font trueTypeFont { get; set; }
    public void ProcessText() { }
    public void UpdateNGUIText() { }
}

public class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    public enum Flip { Nothing, Horizontally, Vertically, Both }
    public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }

    public Type type { get; set; }
    public Flip flip { get; set; }
    public FillDirection fillDirection { get; set; }
    public float fillAmount { get; set; } = 1f;
    public bool invert { get; set; }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] string mSpriteName = "";
    [SerializeField] UIAtlas mAtlas;
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }
    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public bool isValid { get { return !string.IsNullOrEmpty(mSpriteName); } }
    public UISpriteData GetAtlasSprite() { return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null; }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;
    public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
    public Shader shader { get; set; }
    public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
}

public class UISpriteData
{
    public string name = "";
    public int x, y, width, height;
}

/// <summary>An atlas knows only the names of the sprites it was given.</summary>
public class UIAtlas : MonoBehaviour
{
    [SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
    public List<UISpriteData> spriteList { get { return mSprites; } set { mSprites = value; } }
    public Material spriteMaterial { get; set; }
    public Texture texture { get { return null; } }
    public UISpriteData GetSprite(string name) { return mSprites.Find(s => s.name == name); }
    public List<string> GetListOfSprites() { return mSprites.ConvertAll(s => s.name); }
}

public class UIFont : MonoBehaviour { }

public class UIPanel : UIRect
{
    public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Clipping clipping { get; set; }
    public Vector2 clipOffset { get; set; }
    public Vector4 baseClipRegion { get; set; }
    public Vector4 finalClipRegion { get { return baseClipRegion; } }
    public Vector2 clipSoftness { get; set; }
    public int sortingOrder { get; set; }
    public void Refresh() { }
    public void RebuildAllDrawCalls() { }
    public bool IsVisible(UIWidget w) { return w.isVisible; }
    public static void RebuildAll() { }
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight { get; set; } = 720;
    public int activeHeight { get { return manualHeight; } }
    public float pixelSizeAdjustment { get { return 1f; } }
}

public class UIAnchor : MonoBehaviour
{
    public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }
    public Camera uiCamera;
    public GameObject container;
    public Side side = Side.Center;
    public Vector2 relativeOffset = Vector2.zero;
    public Vector2 pixelOffset = Vector2.zero;
}

public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }
    public static string StripSymbols(string text) { return text; }
    public static string EncodeColor(Color c)
    {
        Color32 c32 = c;
        return c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
    }
}
