// Stand-in for the rest of the Unity engine (UnityEngine) that the game's scripts call: math
// types, assets, audio, animation, particles, Resources, PlayerPrefs, Application, Debug, Time,
// Input, WWW and JsonUtility. Values behave as Unity documents them; what only a real device,
// renderer or mixer would do (drawing, sound output, sensors) is kept as plain state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0f);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 operator *(Vector3 v, float d)
        {
            return new Vector3(v.x * d, v.y * d, v.z * d);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black
        {
            get { return new Color(0f, 0f, 0f, 1f); }
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f, 1f); }
        }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin { get { return x; } }
        public float xMax { get { return x + width; } }
        public float yMin { get { return y; } }
        public float yMax { get { return y + height; } }
    }

    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
    }

    public static class Mathf
    {
        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        public static float Clamp01(float value)
        {
            return value < 0f ? 0f : value > 1f ? 1f : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Floor(float f)
        {
            return (float)Math.Floor(f);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with a fixed 1, and Reseed goes back to it, so every run draws the same sequence.
        /// Unity seeds its generator differently on each start.
        /// </summary>
        static System.Random generator = new System.Random(1);

        internal static void Reseed()
        {
            generator = new System.Random(1);
        }

        /// <summary>Between min and max, both included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)generator.NextDouble();
        }

        /// <summary>Between min (included) and max (excluded); min when max is not above it.</summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : generator.Next(min, max);
        }

        public static float value
        {
            get { return (float)generator.NextDouble(); }
        }
    }

    public class Texture2D : Object
    {
        readonly int w;
        readonly int h;

        public Texture2D(int width, int height)
        {
            w = width;
            h = height;
        }

        public int width { get { return w; } }
        public int height { get { return h; } }

        /// <summary>A texture of the size that a PNG's header gives (0 x 0 for anything else).</summary>
        internal static Texture2D FromImage(byte[] data)
        {
            bool png = data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            return png ? new Texture2D(BigEndian(data, 16), BigEndian(data, 20)) : new Texture2D(0, 0);
        }

        static int BigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }

    public class Sprite : Object
    {
        Texture2D spriteTexture;
        Rect spriteRect;
        Vector2 spritePivot;

        public Texture2D texture { get { return spriteTexture; } }
        public Rect rect { get { return spriteRect; } }
        public Vector2 pivot { get { return spritePivot; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.spriteTexture = texture;
            sprite.spriteRect = rect;
            // The pivot is kept as passed. Unity takes it as a fraction of the rect and reports
            // pixels: for a 200 x 100 rect and (0.5, 0.5), Unity's pivot reads (100, 50), while
            // this one reads (0.5, 0.5).
            sprite.spritePivot = pivot;
            return sprite;
        }
    }

    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset(string text)
        {
            content = text;
        }

        public string text { get { return content; } }
    }

    public class AudioClip : Object
    {
        internal float seconds;

        public float length { get { return seconds; } }

        /// <summary>The length that a WAV file's header gives (0 for anything else).</summary>
        internal static float Length(byte[] data)
        {
            if (data.Length < 44 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF") return 0f;
            int byteRate = BitConverter.ToInt32(data, 28);
            for (int i = 12; i + 8 <= data.Length; i += 8 + BitConverter.ToInt32(data, i + 4))
            {
                if (Encoding.ASCII.GetString(data, i, 4) == "data") return byteRate > 0 ? BitConverter.ToInt32(data, i + 4) / (float)byteRate : 0f;
            }
            return 0f;
        }
    }

    /// <summary>
    /// Plays nothing aloud: keeps its clip, which plays for the clip's length or, looping, until
    /// stopped, and the last clip it played once over it (which isPlaying does not count).
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;

        [NonSerialized] bool playing;
        [NonSerialized] double playedAt;
        [NonSerialized] internal AudioClip lastOneShot;
        [NonSerialized] internal float lastOneShotVolume;

        public bool isPlaying
        {
            get { return playing && clip != null && (loop || Engine.time - playedAt < clip.length); }
        }

        public void Play()
        {
            playing = true;
            playedAt = Engine.time;
        }

        public void Stop()
        {
            playing = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            lastOneShot = clip;
            lastOneShotVolume = volumeScale;
        }
    }

    /// <summary>Runs no animation: keeps the triggers it is given.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] internal readonly List<string> triggers = new List<string>();

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }
    }

    /// <summary>Simulates nothing: keeps its seed and the particles it is given.</summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 velocity;
            public float startSize;
        }

        public uint randomSeed;
        public int maxParticles = 1000;
        [NonSerialized] Particle[] alive = new Particle[0];
        [NonSerialized] internal float simulatedTime;

        public void Simulate(float t, bool withChildren, bool restart)
        {
            simulatedTime = restart ? t : simulatedTime + t;
        }

        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, alive.Length);
            Array.Copy(alive, particles, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            alive = new Particle[size];
            Array.Copy(particles, alive, size);
        }
    }

    /// <summary>Draws nothing: keeps the shader values set on it.</summary>
    public class Material : Object
    {
        [NonSerialized] internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Material source)
        {
            if (source == null) return;
            foreach (KeyValuePair<string, float> pair in source.floats) floats[pair.Key] = pair.Value;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// This is a plain field, so changing the array's elements changes the mesh at once.
        /// Unity's vertices getter returns a copy that has to be assigned back.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
    }

    /// <summary>An orthographic camera whose world units are screen pixels.</summary>
    public class Camera : Behaviour
    {
        const float ScreenWidth = 1080f;
        const float ScreenHeight = 1920f;

        static Camera mainCamera;

        public static Camera main
        {
            get
            {
                // Created on first use, so main is never null here. Unity gives null when no
                // enabled camera is tagged MainCamera.
                if (mainCamera == null) mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
                return mainCamera;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // Divides by a fixed 1080 x 1920 screen whatever the camera's position, so (540, 960,
            // 5) gives (0.5, 0.5, 5). In Unity the result depends on the camera's transform and
            // projection.
            return new Vector3(position.x / ScreenWidth, position.y / ScreenHeight, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    /// <summary>Reads the Resources folder at Engine.resourcesPath. The same file gives the same asset.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        internal static void Forget()
        {
            loaded.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            foreach (string file in Files(path, false))
            {
                T asset = Asset(file, typeof(T)) as T;
                if (asset != null) return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> assets = new List<T>();
            foreach (string file in Files(path, true))
            {
                T asset = Asset(file, typeof(T)) as T;
                if (asset != null) assets.Add(asset);
            }
            return assets.ToArray();
        }

        static List<string> Files(string path, bool folders)
        {
            List<string> files = new List<string>();
            string full = Path.Combine(Engine.resourcesPath, path ?? string.Empty);
            if (folders && Directory.Exists(full))
            {
                files.AddRange(Directory.GetFiles(full, "*", SearchOption.AllDirectories));
            }
            else if (!full.EndsWith("/") && Directory.Exists(Path.GetDirectoryName(full)))
            {
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(full)))
                {
                    if (string.Equals(Path.GetFileNameWithoutExtension(file), Path.GetFileName(full), StringComparison.OrdinalIgnoreCase)) files.Add(file);
                }
            }
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        static Object Asset(string file, Type type)
        {
            string key = type.Name + ":" + file;
            Object asset;
            if (loaded.TryGetValue(key, out asset)) return asset;
            string extension = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(TextAsset) && ".txt.html.htm.xml.json.bytes.csv".Contains(extension))
            {
                asset = new TextAsset(File.ReadAllText(file));
            }
            else if ((type == typeof(Sprite) || type == typeof(Texture2D)) && (extension == ".png" || extension == ".jpg"))
            {
                Texture2D texture = Texture2D.FromImage(File.ReadAllBytes(file));
                texture.name = name;
                asset = type == typeof(Texture2D) ? (Object)texture
                    : Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width * 0.5f, texture.height * 0.5f));
            }
            else if (type == typeof(AudioClip) && (extension == ".wav" || extension == ".ogg" || extension == ".mp3"))
            {
                AudioClip clip = new AudioClip();
                // Only a WAV header yields a length, so an OGG or MP3 clip reports 0 seconds here.
                // Unless it loops, isPlaying is then false at once after Play. Unity knows those
                // clips' real length.
                clip.seconds = AudioClip.Length(File.ReadAllBytes(file));
                asset = clip;
            }
            if (asset == null) return null;
            asset.name = name;
            loaded[key] = asset;
            return asset;
        }
    }

    /// <summary>Kept in PlayerPrefs.txt under Application.persistentDataPath on Save().</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        internal static void Forget()
        {
            values = null;
        }

        static Dictionary<string, object> Values()
        {
            // Reloads from the file whenever persistentDataPath has changed. Unity keeps
            // PlayerPrefs in a per-platform store apart from that folder.
            if (values != null && loadedFrom == Application.persistentDataPath) return values;
            values = new Dictionary<string, object>();
            loadedFrom = Application.persistentDataPath;
            if (!File.Exists(FilePath)) return values;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string value = Unescape(parts[2]);
                values[Unescape(parts[0])] = parts[1] == "f" ? (object)float.Parse(value, CultureInfo.InvariantCulture) : value;
            }
            return values;
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        }

        static string Unescape(string s)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    result.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i]);
                }
                else
                {
                    result.Append(s[i]);
                }
            }
            return result.ToString();
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object value;
            return Values().TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Values()[key] = value;
        }

        public static string GetString(string key, string defaultValue)
        {
            object value;
            return Values().TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static void SetString(string key, string value)
        {
            Values()[key] = value;
        }

        public static bool HasKey(string key)
        {
            return Values().ContainsKey(key);
        }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> pair in Values())
            {
                bool isFloat = pair.Value is float;
                string value = isFloat ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : (string)pair.Value;
                lines.Add(Escape(pair.Key) + "\t" + (isFloat ? "f" : "s") + "\t" + Escape(value));
            }
            // Only Save writes the file, so values set without it are gone when the process ends.
            // Unity also writes PlayerPrefs when the application quits.
            File.WriteAllLines(FilePath, lines);
        }
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "messenger-story");

        /// <summary>The folder the game saves in; settable here (tests use a temporary folder).</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }

        public static string version
        {
            // Fixed at 1.0. Unity returns the version set in the project's Player Settings.
            get { return "1.0"; }
        }

        /// <summary>The phone's browser is not here: the address is printed.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("[browser] " + url);
        }

        public static void Quit()
        {
            // Only raises a flag for Engine. Unity's Quit shuts the running player down.
            Engine.quitRequested = true;
        }
    }

    /// <summary>Renders nothing: keeps the quality level it is set to.</summary>
    public static class QualitySettings
    {
        internal static int level;

        public static void SetQualityLevel(int index)
        {
            level = index;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        internal static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            get { return Engine.DeltaTime; }
        }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>A key pressed through Engine.PressKey answers for one frame; mouse, touch and tilt stay idle.</summary>
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.IsKeyDown(key);
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static Vector3 mousePosition
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        public static Vector3 acceleration
        {
            get { return new Vector3(0f, 0f, 0f); }
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// With IncludeFields, System.Text.Json reads and writes public fields and also public
        /// properties, but no private fields. Unity's JsonUtility takes public fields and private
        /// fields marked SerializeField, and no properties.
        /// </summary>
        static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            try
            {
                return System.Text.Json.JsonSerializer.Deserialize<T>(json, options);
            }
            catch (System.Text.Json.JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }

        public static string ToJson(object obj)
        {
            return System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), options);
        }
    }

    /// <summary>Downloads its address; a coroutine that yields it waits until it is done.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

        bool done;
        byte[] bytes = new byte[0];

        public WWW(string url)
        {
            Engine.requestsInFlight++;
            client.GetByteArrayAsync(url).ContinueWith(download =>
            {
                // A failed download leaves the data empty and keeps no error text, so texture then
                // reads 0 x 0. Unity's WWW reports the failure through its error property.
                byte[] data = download.IsCompletedSuccessfully ? download.Result : new byte[0];
                Engine.Post(() =>
                {
                    Engine.requestsInFlight--;
                    bytes = data;
                    done = true;
                });
            });
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }

        /// <summary>Lets go of the downloaded data.</summary>
        public void Dispose()
        {
            bytes = new byte[0];
        }

        /// <summary>A texture of the downloaded image's size.</summary>
        public Texture2D texture
        {
            get { return Texture2D.FromImage(bytes); }
        }
    }
}
