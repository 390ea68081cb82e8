// Stand-in for Unity's runtime services: Input (fed by the host), Time, Application, Debug,
// TextAsset, Texture2D and Sprite holding pixels, AudioClip holding samples and an AudioSource with no device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild => true;
        static void Send(object message, LogType type, string stackTrace = "")
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.Raise(text, stackTrace ?? "", type);
        }
        public static void Log(object message) => Send(message, LogType.Log);
        public static void Log(object message, Object context) => Send(message, LogType.Log);
        public static void LogFormat(string format, params object[] args) => Send(string.Format(format, args), LogType.Log);
        public static void LogWarning(object message) => Send(message, LogType.Warning);
        public static void LogWarning(object message, Object context) => Send(message, LogType.Warning);
        public static void LogError(object message) => Send(message, LogType.Error);
        public static void LogError(object message, Object context) => Send(message, LogType.Error);
        public static void LogErrorFormat(string format, params object[] args) => Send(string.Format(format, args), LogType.Error);
        public static void LogException(Exception exception) => Send(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) Send("Assertion failed", LogType.Assert); }
        public static void Assert(bool condition, object message) { if (!condition) Send(message, LogType.Assert); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
        public static void Break() { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Action<bool> focusChanged;
        public static event LowMemoryCallback lowMemory;
        public delegate void LowMemoryCallback();

        static string Base => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>The folder of the program's data; settings.savedata lives in its parent.</summary>
        public static string dataPath = Path.Combine(Base, "Data");
        public static string streamingAssetsPath = Path.Combine(Base, "StreamingAssets");
        public static string persistentDataPath = Path.Combine(Base, "Persistent");
        /// <summary>Unity creates the cache folder before the game starts.</summary>
        public static string temporaryCachePath = Directory.CreateDirectory(Path.Combine(Base, "Temp")).FullName;
        public static int targetFrameRate = 60;
        public static bool runInBackground = true;
        public static bool isFocused = true;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string version = "1.0";
        public static string productName = "Scorpion";
        public static string companyName = "";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        /// <summary>Set when Quit is called; the host's loop ends.</summary>
        public static bool QuitRequested;
        /// <summary>Each URL handed to the browser.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
        public static void Quit() { QuitRequested = true; }
        /// <summary>Runs what Unity runs when the player quits (OnApplicationQuit on every behaviour, then quitting).</summary>
        public static void RunQuit()
        {
            foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>(true)) mb.SendMessage("OnApplicationQuit");
            quitting?.Invoke();
        }
        /// <summary>Focus gained or lost: OnApplicationFocus on every active behaviour.</summary>
        public static void SetFocus(bool focus)
        {
            isFocused = focus;
            foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>()) mb.SendMessage("OnApplicationFocus", focus);
            focusChanged?.Invoke(focus);
        }
        public static void OpenURL(string url) { OpenedURLs.Add(url); Console.WriteLine("Open URL: " + url); }
    }

    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, OSXPlayer = 1 }
    public enum SystemLanguage { English = 10 }

    public static class Time
    {
        public static float deltaTime = 1f / 60;
        /// <summary>
        /// Unscaled time equals scaled time and timeScale is never applied here, whereas Unity
        /// scales deltaTime and time by timeScale.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static float unscaledTime => time;
        /// <summary>
        /// This is game time advanced by Advance, not a real clock as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => time;
        public static float timeSinceLevelLoad => time;
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1;
        public static int frameCount { get; private set; }
        internal static void Advance() { time += deltaTime; frameCount++; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;
        public static string inputString = "";
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;

        /// <summary>Host: the key goes down this frame (held until Release).</summary>
        public static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        /// <summary>Host: the key goes up.</summary>
        public static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }
        public static void ReleaseAll() { foreach (var k in held.ToList()) Release(k); }
        internal static void EndFrame() { down.Clear(); up.Clear(); mouseScrollDelta = Vector2.zero; inputString = ""; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string key) => GetKey(Parse(key));
        public static bool GetKeyDown(string key) => GetKeyDown(Parse(key));
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// Always 0 in this stub, whereas Unity returns the axis value and throws for an axis name
        /// that is not defined.
        /// </summary>
        public static float GetAxis(string axis) => 0;
        /// <summary>
        /// Enum names are matched without regard to case, and an unknown name gives None, so it
        /// reads as not pressed; Unity expects names such as "left shift" and throws for a name it
        /// does not know.
        /// </summary>
        static KeyCode Parse(string key) => Enum.TryParse(key, true, out KeyCode k) ? k : KeyCode.None;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static float dpi = 96;
        public static bool fullScreen;
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
        public static int qualityLevel { get; private set; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { qualityLevel = index; }
    }

    [Flags]
    public enum CopyTextureSupport { None = 0, Basic = 1, Copy3D = 2, DifferentTypes = 4, TextureToRT = 8, RTToTexture = 16 }

    public static class SystemInfo
    {
        /// <summary>No graphics device: textures are copied on the CPU.</summary>
        public static CopyTextureSupport copyTextureSupport => CopyTextureSupport.None;
    }

    public static class Cursor
    {
        public static bool visible = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { }
    }
    public enum CursorMode { Auto, ForceSoftware }

    public static class GUIUtility
    {
        /// <summary>The system clipboard: kept in memory.</summary>
        public static string systemCopyBuffer = "";
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        /// <summary>
        /// Always null in this stub, whereas Unity loads the asset from a Resources folder.
        /// </summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Every operation counts as already done.
        /// </summary>
        public bool isDone => true;
        public float progress => 1;
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static void InitState(int seed) { random = new System.Random(seed); }
        public static float value => (float)random.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        /// <summary>The asset as a file's bytes; null bytes (a missing file) give null text and bytes.</summary>
        public TextAsset(byte[] bytes) { data = bytes; }
        public static TextAsset FromFile(string path) => new TextAsset(File.Exists(path) ? File.ReadAllBytes(path) : null) { name = Path.GetFileNameWithoutExtension(path) };
        public string text => data == null ? null : new StreamReader(new MemoryStream(data), true).ReadToEnd();
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        public TextureWrapMode wrapModeU;
        public TextureWrapMode wrapModeV;
    }

    /// <summary>Pixels in memory, row 0 at the bottom as in Unity.</summary>
    public class Texture2D : Texture
    {
        Color32[] pixels;
        int w, h;
        public TextureFormat format;
        public override int width { get => w; set { } }
        public override int height { get => h; set { } }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            w = width; h = height; this.format = format;
            pixels = new Color32[w * h];
        }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }

        /// <summary>
        /// Coordinates out of range are always clamped here, whatever the wrapMode, whereas Unity
        /// repeats them when the wrap mode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Wrap(x, w) + Wrap(y, h) * w];
        public Color32 GetPixel32(int x, int y) => pixels[Wrap(x, w) + Wrap(y, h) * w];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[x + y * w] = color; }
        public Color[] GetPixels() => pixels.Select(p => (Color)p).ToArray();
        public Color[] GetPixels(int x, int y, int bw, int bh)
        {
            var result = new Color[bw * bh];
            for (int j = 0; j < bh; j++) for (int i = 0; i < bw; i++) result[i + j * bw] = GetPixel(x + i, y + j);
            return result;
        }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
        public void SetPixels(int x, int y, int bw, int bh, Color[] colors)
        {
            for (int j = 0; j < bh; j++) for (int i = 0; i < bw; i++) SetPixel(x + i, y + j, colors[i + j * bw]);
        }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        /// <summary>
        /// These do nothing because the pixels live only in memory and there is no GPU copy to
        /// upload.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { w = width; h = height; pixels = new Color32[w * h]; return true; }
        public void Reinitialize(int width, int height) => Resize(width, height);
        static int Wrap(int v, int size) => v < 0 ? 0 : v >= size ? size - 1 : v;

        /// <summary>Decodes a PNG, BMP, GIF or JPEG file's bytes (System.Drawing) into the texture.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                using (var ms = new MemoryStream(data))
                using (var bmp = new System.Drawing.Bitmap(ms))
                {
                    w = bmp.Width; h = bmp.Height;
                    pixels = new Color32[w * h];
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                        {
                            var c = bmp.GetPixel(x, y);
                            pixels[x + (h - 1 - y) * w] = new Color32(c.R, c.G, c.B, c.A);
                        }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// markNonReadable is ignored, so the pixels stay readable.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable) => LoadImage(data);

        public byte[] EncodeToPNG()
        {
            using (var bmp = new System.Drawing.Bitmap(Math.Max(w, 1), Math.Max(h, 1)))
            {
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        var c = pixels[x + (h - 1 - y) * w];
                        bmp.SetPixel(x, y, System.Drawing.Color.FromArgb(c.a, c.r, c.g, c.b));
                    }
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data);
        public static byte[] EncodeToPNG(Texture2D tex) => tex.EncodeToPNG();
    }

    public static class Graphics
    {
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            // Pixels are copied on the CPU through SetPixel, so writes outside the destination are
            // dropped and srcElement, srcMip, dstElement and dstMip are ignored; Unity copies only
            // GPU data here.
            var s = (Texture2D)src; var d = (Texture2D)dst;
            for (int y = 0; y < srcHeight; y++)
                for (int x = 0; x < srcWidth; x++)
                    d.SetPixel(dstX + x, dstY + y, s.GetPixel(srcX + x, srcY + y));
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        /// <summary>
        /// Always the same as rect in this stub, whereas Unity gives a different rectangle for
        /// sprites packed into an atlas.
        /// </summary>
        public Rect textureRect => rect;
        public Vector4 border;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
        /// <summary>
        /// pixelsPerUnit is ignored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    /// <summary>Samples in memory (interleaved floats).</summary>
    public class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0 : (float)samples / frequency;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[(long)lengthSamples * channels] };

        public bool SetData(float[] source, int offsetSamples)
        {
            Array.Copy(source, 0, data, offsetSamples * channels, Math.Min(source.Length, data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] target, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, target, 0, Math.Min(target.Length, data.Length - offsetSamples * channels));
            return true;
        }

        public bool LoadAudioData() => true;
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    /// <summary>An audio source with no device: it holds what it was given to play.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop, mute, playOnAwake;
        public bool isPlaying { get; private set; }
        public int timeSamples;
        public float time;
        /// <summary>Clips handed over by PlayOneShot, in order.</summary>
        public readonly List<AudioClip> PlayedClips = new List<AudioClip>();

        /// <summary>
        /// isPlaying stays true until Stop or Pause is called and never turns false when the clip
        /// ends; volume, pitch and loop have no effect.
        /// </summary>
        public void Play() { isPlaying = clip != null; if (clip != null) { PlayedClips.Add(clip); Console.WriteLine($"AudioSource plays {clip.name}: {clip.samples} samples, {clip.channels} channel(s) at {clip.frequency} Hz"); } }
        public void PlayOneShot(AudioClip oneShot) { var c = clip; clip = oneShot; Play(); clip = c; }
        /// <summary>
        /// volumeScale is ignored.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale) => PlayOneShot(oneShot);
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }
    }

    public class Camera : Behaviour
    {
        public static Camera main;
        /// <summary>
        /// Both conversions return the point unchanged, with no projection, unlike Unity's camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) => p;
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1;
        public int sortingOrder;
        public bool overrideSorting;
        public Canvas rootCanvas => GetComponentsInParent<Canvas>(true).LastOrDefault() ?? this;
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public class CanvasRenderer : Component { }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            // The cam argument is ignored, and the point is compared directly with the world
            // corners, with corners[0] at the bottom left and corners[2] at the top right.
            return screenPoint.x >= corners[0].x && screenPoint.x <= corners[2].x && screenPoint.y >= corners[0].y && screenPoint.y <= corners[2].y;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The point passes through InverseTransformPoint and the method always returns true,
            // whereas Unity returns false when the point cannot be mapped onto the rectangle's
            // plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
