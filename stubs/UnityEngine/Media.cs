// Stand-in for the Unity engine (UnityEngine): textures (sizes and pixels; LoadImage decodes PNG/JPG/GIF
// with StbImageSharp; nothing is drawn), audio, camera, animation, colliders and renderers as plain values.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// Textures keep their pixels in a managed array that Apply never uploads, while the audio,
    /// camera and animation types only record flags and return fixed or passed-through values.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height; this.format = format;
            pixels = new Color32[width * height];
        }

        /// <summary>Decodes PNG, JPG or GIF data into this texture; false (texture unchanged) when the data is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                SetImage(image.Width, image.Height, image.Data);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>Sets the pixels from RGBA rows stored top row first, as image files hold them.</summary>
        internal void SetImage(int w, int h, byte[] rgba)
        {
            width = w; height = h;
            pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = ((h - 1 - y) * w + x) * 4;
                    pixels[y * w + x] = new Color32(rgba[i], rgba[i + 1], rgba[i + 2], rgba[i + 3]);
                }
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped, whereas Unity clamps or repeats them
        /// according to the texture's wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color[] GetPixels() { return Array.ConvertAll(pixels, p => (Color)p); }
        public void SetPixels(Color[] colors) { pixels = Array.ConvertAll(colors, c => (Color32)c); }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any Camera found counts here, whereas Unity returns the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main { get { return FindObjectOfType<Camera>(); } }
        public bool orthographic { get; set; } = true;
        public int cullingMask { get; set; } = -1;
        /// <summary>
        /// Both conversions return the point unchanged instead of projecting it through the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return p; }
        public Ray ScreenPointToRay(Vector3 p) { return new Ray(p, Vector3.forward); }
    }

    public class AnimationClip : Object { public float length { get; set; } }

    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = clip != null; return isPlaying; }
        /// <summary>
        /// Returns true for any name, whereas Unity returns false when no animation of that name
        /// can be played.
        /// </summary>
        public bool Play(string animation) { isPlaying = true; return true; }
        public void Stop() { isPlaying = false; }
        public void Stop(string name) { isPlaying = false; }
        public bool IsPlaying(string name) { return isPlaying; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; } = new Material();
    }
}
