// Stand-in for Unity's asset and device classes: text assets hold their text; textures, clips,
// materials and meshes are blank; cameras, renderers, colliders and animations hold the state the
// code sets and draw nothing. AudioSource is a device: it prints what would play.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this(new byte[0]) { }
        internal TextAsset(byte[] data) { this.data = data; }
        public string text { get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    /// <summary>A blank texture: it keeps its size and nothing else.</summary>
    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
        public void Apply() { }
        public void SetPixel(int x, int y, Color c) { }
        public Color GetPixel(int x, int y) { return Color.clear; }
        public byte[] EncodeToPNG() { return new byte[0]; }
    }

    public class AudioClip : Object
    {
        public float length { get { return 0f; } }
    }

    public class Font : Object { }
    public class Mesh : Object { }
    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material() { shader = Shader.Find("Diffuse"); }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public int renderQueue { get; set; }
        public void SetColor(string name, Color c) { if (name == "_Color") color = c; }
        public Color GetColor(string name) { return color; }
        public void SetFloat(string name, float value) { }
        public void SetTexture(string name, Texture t) { mainTexture = t; }
        public bool HasProperty(string name) { return true; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public class Renderer : Component
    {
        Material mat = new Material();
        public bool enabled { get; set; } = true;
        public Material material { get { return mat; } set { mat = value; } }
        public Material sharedMaterial { get { return mat; } set { mat = value; } }
        public Material[] materials { get { return new[] { mat }; } set { if (value != null && value.Length > 0) mat = value[0]; } }
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
        public int sortingOrder { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
    public class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get; set; } }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }
    public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }
    public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; }
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        public static Camera main { get { return (Camera)Object.FindObjectOfType(typeof(Camera)); } }
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return p; }
        public Vector3 WorldToViewportPoint(Vector3 p) { return p; }
        public Vector3 ViewportToWorldPoint(Vector3 p) { return p; }
        public Ray ScreenPointToRay(Vector3 p) { return new Ray(p, Vector3.forward); }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float d) { return origin + direction * d; }
    }

    public class AnimationState
    {
        public string name;
        public float speed = 1f;
        public float time;
        public float normalizedTime;
        public float length;
        public bool enabled;
        public WrapMode wrapMode;
        public AnimationClip clip;
    }

    /// <summary>Holds its clips and the one playing; plays nothing.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string playing;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public bool isPlaying { get { return playing != null; } }
        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState { name = name };
                return s;
            }
        }
        public void AddClip(AnimationClip c, string name) { this[name].clip = c; }
        public int GetClipCount() { return states.Count; }
        public AnimationClip GetClip(string name) { return states.TryGetValue(name, out AnimationState s) ? s.clip : null; }
        public bool Play() { playing = clip != null ? clip.name : "default"; return true; }
        public bool Play(string name) { playing = name; return true; }
        public bool Play(string name, PlayMode mode) { return Play(name); }
        public void CrossFade(string name) { playing = name; }
        public void CrossFade(string name, float fadeLength) { playing = name; }
        public AnimationState PlayQueued(string name) { playing = name; return this[name]; }
        public bool IsPlaying(string name) { return playing == name; }
        public void Stop() { playing = null; }
        public void Stop(string name) { if (playing == name) playing = null; }
        public void Sample() { }
        public IEnumerator GetEnumerator() { return states.Values.GetEnumerator(); }
    }

    /// <summary>A sound device: it prints what would play.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public bool isPlaying { get; private set; }
        public float time { get; set; }
        public void Play() { isPlaying = true; Player.Log.WriteLine("[Audio] play " + (clip != null ? clip.name : "(none)")); }
        public void Play(ulong delay) { Play(); }
        public void PlayOneShot(AudioClip c) { Player.Log.WriteLine("[Audio] play " + (c != null ? c.name : "(none)")); }
        public void PlayOneShot(AudioClip c, float volumeScale) { PlayOneShot(c); }
        public void Stop() { if (isPlaying) Player.Log.WriteLine("[Audio] stop " + (clip != null ? clip.name : "(none)")); isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
