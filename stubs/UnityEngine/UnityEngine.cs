// A stand-in for the Unity engine, which can't run here: only the members that src/, example/ and
// tests/ use. There is no GPU and no geometry: a camera renders by filling its viewport in its
// target texture with its background colour. Pixel rows are stored bottom-up, as in the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BigGustave;

#pragma warning disable CS0660, CS0661

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;

        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once here, whereas Unity delays it until after the
            // current frame's update loop.
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                GameObject.all.Remove(gameObject);
                gameObject.components.ForEach(component => component.destroyed = true);
            }
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return GameObject.all.Where(gameObject => gameObject.activeInHierarchy)
                                 .SelectMany(gameObject => gameObject.components)
                                 .Where(component => !component.destroyed && type.IsInstanceOfType(component))
                                 .ToArray();
        }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";
        public bool activeInHierarchy { get; private set; } = true;

        public GameObject()
        {
            all.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public void SetActive(bool value)
        {
            activeInHierarchy = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour
    {
        public float depth;
        public Rect rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        public RenderTexture targetTexture;
        public Color backgroundColor;

        public static Camera main
        {
            get { return FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(camera => camera.gameObject.tag == "MainCamera"); }
        }

        public void RenderDontRestore()
        {
            Texture target = targetTexture;
            for (int y = (int)(rect.y * target.height); y < (int)((rect.y + rect.height) * target.height); y++)
            {
                for (int x = (int)(rect.x * target.width); x < (int)((rect.x + rect.width) * target.width); x++)
                {
                    target.pixels[y * target.width + x] = backgroundColor;
                }
            }
        }
    }

    public class Texture : Object
    {
        public int width { get; }
        public int height { get; }
        internal readonly Color[] pixels;

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        bool created;

        public int antiAliasing { get; set; } = 1;

        /// <summary>
        /// Depth and format are ignored here; Unity allocates a depth buffer and a pixel format
        /// from them.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height) { }

        public bool IsCreated()
        {
            return created;
        }

        public bool Create()
        {
            return created = true;
        }
    }

    public class Texture2D : Texture
    {
        readonly TextureFormat format;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
            format = textureFormat;
        }

        // Nothing to upload without a GPU.
        public void Apply() { }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture active = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    pixels[(destY + y) * width + destX + x] = active.pixels[((int)source.y + y) * active.width + (int)source.x + x];
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = format == TextureFormat.ARGB32;
            PngBuilder builder = PngBuilder.Create(width, height, alpha);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color color = pixels[(height - 1 - y) * width + x];
                    builder.SetPixel(new Pixel(ToByte(color.r), ToByte(color.g), ToByte(color.b), alpha ? ToByte(color.a) : (byte)255, false), x, y);
                }
            }
            return builder.Save();
        }

        static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0.0f, 1.0f) * 255);
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies the pixel array one for one, so it needs textures of the same size; Unity's Blit
        /// renders the source into dest and scales it to fit.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            Array.Copy(source.pixels, dest.pixels, source.pixels.Length);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1.0f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public enum RenderTextureFormat { ARGB32 }

    public enum TextureFormat { RGB24, ARGB32 }

    public static class QualitySettings
    {
        public static int antiAliasing;
    }

    public static class Screen
    {
        /// <summary>
        /// Assignable here; in Unity Screen.width and Screen.height are read-only.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        /// <summary>
        /// Assignable here and set to the working directory; Unity's persistentDataPath is
        /// read-only and depends on the platform.
        /// </summary>
        public static string persistentDataPath = Directory.GetCurrentDirectory();
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
