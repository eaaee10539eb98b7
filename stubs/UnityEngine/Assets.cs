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
        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>A blank texture: it keeps its size and nothing else.</summary>
    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public void Apply() { }
    }

    public class AudioClip : Object
    {
    }
    public class Shader : Object
    {
        /// <summary>
        /// This always returns a new shader with the given name, even for a name no shader has.
        /// Unity returns null when no shader of that name is found.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material() { shader = Shader.Find("Diffuse"); }
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// Only "_Color" is kept, and it becomes color. Any other property name is dropped, whereas
        /// Unity stores it on the material.
        /// </summary>
        public void SetColor(string name, Color c) { if (name == "_Color") color = c; }
    }

    public class AnimationClip : Object
    {
    }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public class Renderer : Component
    {
        Material mat = new Material();
        public bool enabled { get; set; } = true;
        public Material material { get { return mat; } set { mat = value; } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
    public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
    }

    public class AnimationState
    {
        public string name;
        public float speed = 1f;
        public float normalizedTime;
        public AnimationClip clip;
    }

    /// <summary>Holds its clips and the one playing; plays nothing.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string playing;
        public AnimationCullingType cullingType { get; set; }
        public AnimationState this[string name]
        {
            get
            {
                // An unknown name creates and keeps a new empty state here. Unity's Animation
                // indexer returns null for a name with no clip.
                if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState { name = name };
                return s;
            }
        }
        public void AddClip(AnimationClip c, string name) { this[name].clip = c; }
        public AnimationClip GetClip(string name) { return states.TryGetValue(name, out AnimationState s) ? s.clip : null; }
        /// <summary>
        /// This returns true even when no clip has that name. Unity's Animation.Play returns false
        /// in that case.
        /// </summary>
        public bool Play(string name) { playing = name; return true; }
        public bool Play(string name, PlayMode mode) { return Play(name); }
        public void CrossFade(string name, float fadeLength) { playing = name; }
        public IEnumerator GetEnumerator() { return states.Values.GetEnumerator(); }
    }

    /// <summary>A sound device: it prints what would play.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; Player.Log.WriteLine("[Audio] play " + (clip != null ? clip.name : "(none)")); }
        public void PlayOneShot(AudioClip c) { Player.Log.WriteLine("[Audio] play " + (c != null ? c.name : "(none)")); }
        public void Stop() { if (isPlaying) Player.Log.WriteLine("[Audio] stop " + (clip != null ? clip.name : "(none)")); isPlaying = false; }
    }
}
