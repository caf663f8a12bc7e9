// Stands in for Unity's engine (UnityEngine, UnityEngine.Networking and
// UnityEngine.AddressableAssets), which can't be had or run here: time, logging, rendering
// state, textures and asset loading, written from the calls that the mod and the host's part make.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// 50 steps a second; every frame of the world is one fixed step, so deltaTime is the
        /// same 0.02 s.
        /// </summary>
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime => fixedDeltaTime;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("[Warning: Unity Log] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error  : Unity Log] " + message);
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

        /// <summary>
        /// The shaders the game ships: its standard shader and the engine's Standard and
        /// Sprites/Default. Any other name gives null.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name != "Hopoo Games/Deferred/Standard" && name != "Standard" && name != "Sprites/Default") return null;
            if (!known.TryGetValue(name, out Shader shader)) known[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    /// <summary>
    /// Keeps every colour and keyword set on it, so they can be read back; numbers are not read
    /// back, so none are kept.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out Color c) ? c : Color.clear;
        public void SetFloat(string property, float value)
        {
        }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool forceRenderingOff;
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Light : Behaviour
    {
    }

    /// <summary>
    /// Writes the rest pose to its bones in each Update, so that poses set in LateUpdate start
    /// from it every frame.
    /// </summary>
    public class Animator : MonoBehaviour
    {
        public Transform[] bones;
        public Quaternion[] pose;

        private void Update()
        {
            for (int i = 0; i < bones.Length; i++)
                if (bones[i]) bones[i].localRotation = pose[i];
        }
    }

    public class Texture2D : Object
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// The host is the server, so server-only code always runs.
        /// </summary>
        public static bool active => true;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>
        /// Serves the game assets built in code by RoR2.GameAssets; an unknown key throws.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
            new AsyncOperationHandle<T>((T)RoR2.GameAssets.Load((string)key));
    }

    public struct AsyncOperationHandle<T>
    {
        private readonly T result;

        public AsyncOperationHandle(T result) { this.result = result; }

        public T WaitForCompletion() => result;
    }
}
