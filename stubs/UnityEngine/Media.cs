// Stand-in for the Unity engine's renderer, audio and UI (UnityEngine, UnityEngine.UI): nothing is
// drawn or heard; what a player would see or hear change is printed, and GUI remembers the textures
// drawn in the last frame.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public Vector2 center => new Vector2(x + width / 2, y + height / 2);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Matrix4x4 { }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class GUI
    {
        public static Color color, backgroundColor;
        public static Matrix4x4 matrix;
        static List<Texture> frame = new List<Texture>(), last = new List<Texture>();

        /// <summary>The textures drawn in the last frame.</summary>
        public static IReadOnlyList<Texture> drawn => last;

        /// <summary>
        /// Draws and records nothing, so a box never shows in GUI.drawn; Unity draws it.
        /// </summary>
        public static void Box(Rect position, string text) { }

        /// <summary>
        /// Records the texture only; GUI.color, and so the fade's alpha, is never applied or kept.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) => frame.Add(image);

        internal static void BeginFrame() => frame = new List<Texture>();

        internal static void EndFrame()
        {
            if (!frame.SequenceEqual(last)) Console.WriteLine("drawn: " + string.Join(", ", frame));
            last = frame;
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Leaves GUI.matrix unchanged, where Unity rotates the GUI around the point.
        /// </summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }

    public class Material : Object { }

    public class AudioClip : Object { }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Takes a PNG's size from its header; the picture itself is the renderer's.</summary>
        public bool LoadImage(byte[] data)
        {
            // Data that is not PNG, a JPEG for instance, gives false and keeps the texture's size,
            // while Unity's LoadImage also reads JPEG.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, name = texture.name };
    }

    public class MeshRenderer : Component
    {
        Material shown;

        public Material material { get => shown; set => Set(ref shown, value, "material"); }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
            PlayerLoop.Show(gameObject, "playing " + clip);
        }

        public void Pause()
        {
            isPlaying = false;
            PlayerLoop.Show(gameObject, "paused");
        }

        public void Stop()
        {
            isPlaying = false;
            PlayerLoop.Show(gameObject, "stopped");
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        string shown = "";

        public string text { get => shown; set => Set(ref shown, value, "text"); }
    }

    public class InputField : Behaviour
    {
        string typed = "";

        public string text { get => typed; set => Set(ref typed, value, "typed"); }
    }

    public class Image : Behaviour
    {
        Sprite shown;
        float fill = 1;

        public Sprite sprite { get => shown; set => Set(ref shown, value, "sprite"); }
        public float fillAmount { get => fill; set => Set(ref fill, value, "fill"); }
    }

    public class Button : Behaviour
    {
        bool usable = true;

        public bool interactable { get => usable; set => Set(ref usable, value, "interactable"); }
    }

    public class Toggle : Behaviour
    {
        bool ticked;

        public bool isOn { get => ticked; set => Set(ref ticked, value, "ticked"); }
    }
}
