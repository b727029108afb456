// Заглушка движка Unity (UnityEngine, UnityEngine.UI): только то, что зовут Login, классы игры и хост.
// Кадр (Engine.Frame): Start новых скриптов, Update активных, отложенные Invoke, шаг каждой корутины;
// Time.time растет на шаг за кадр, так что сцена не ждет реального времени.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class Engine
    {
        public static List<Component> components = new List<Component>();
        public static List<string> log = new List<string>();
        public static List<(MonoBehaviour b, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        public static List<IEnumerator> coroutines = new List<IEnumerator>();
        static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        public static void Log(string line)
        {
            log.Add(line);
            Console.WriteLine(line);
        }

        // новый запуск: старая сцена уничтожается, время с нуля, PlayerPrefs из файла
        public static void Reset()
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>())
            {
                Call(b, "OnDestroy");
            }
            components.Clear();
            invokes.Clear();
            coroutines.Clear();
            started.Clear();
            log.Clear();
            Time.time = 0;
            Application.loadedLevel = null;
            PlayerPrefs.Load();
        }

        public static void Frame()
        {
            List<MonoBehaviour> active = components.OfType<MonoBehaviour>().Where(b => b.gameObject.activeInHierarchy).ToList();
            foreach (MonoBehaviour b in active.Where(b => started.Add(b)).ToList())
            {
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in active)
            {
                Call(b, "Update");
            }
            foreach (var i in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(i);
                Call(i.b, i.method);
            }
            // Every coroutine advances one step per frame whatever it yields; Unity waits, for
            // example, the full time of a WaitForSeconds.
            coroutines.RemoveAll(c => !c.MoveNext());
            Input.down = false;
            Time.time += 0.05f;
            Thread.Sleep(5);// сеть успевает ответить
        }

        public static void Call(MonoBehaviour b, string method)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                m?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Log("exception " + e.InnerException);
            }
        }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Only checks for null; Unity also gives false for a destroyed object.
        /// </summary>
        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null);
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        public bool activeSelf = true;
        List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelf != value) Engine.Log((value ? "on " : "off ") + name);
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            Engine.components.Add(c);
            // Awake runs even when the object or a parent is inactive; Unity calls it only once
            // the object is active.
            if (c is MonoBehaviour b) Engine.Call(b, "Awake");
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add((this, methodName, Time.time + time));
        }

        // первый шаг сразу, остальные по шагу за кадр
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Engine.coroutines.Add(routine);
        }

        public static void print(object message)
        {
            Engine.Log("print " + message);
        }
    }

    public class TextMesh : Component
    {
        string value;

        public string text
        {
            get { return value; }
            set
            {
                if (this.value != value) Engine.Log("text " + value);
                this.value = value;
            }
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Animator : Component
    {
        public string trigger;

        public void SetTrigger(string name)
        {
            trigger = name;
            Engine.Log("trigger " + gameObject.name + " " + name);
        }
    }

    public class Collider2D : Component
    {
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        // попадание: активный коллайдер, стоящий в этой точке
        public static RaycastHit2D Raycast(Vector3 origin, Vector3 direction)
        {
            // Ignores direction and collider shape and hits only an object standing exactly at
            // origin; Unity casts the ray against collider shapes.
            return new RaycastHit2D { collider = Engine.components.OfType<Collider2D>().FirstOrDefault(c => c.gameObject.activeInHierarchy && c.gameObject.transform.position.Equals(origin)) };
        }
    }

    public class Camera
    {
        public static Camera main = new Camera();

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Returns the point unchanged; a Unity camera converts screen to world coordinates.
            return position;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool down;// хост нажимает точку на один кадр

        public static bool GetMouseButtonDown(int button)
        {
            // Ignores button, so any button number reports the host's click.
            return down;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward = new Vector3(0, 0, 1);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Texture2D : Object
    {
        public int width;
        public int height;
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            }
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            // Keeps the caller's array; Unity copies the colours.
            pixels = colors;
        }

        public bool LoadImage(byte[] data)
        {
            // Unreadable data throws here and the method never returns false, where Unity returns
            // false.
            ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            width = image.Width;
            height = image.Height;
            pixels = image.Data.Chunk(4).Select(p => new Color(p[0] / 255f, p[1] / 255f, p[2] / 255f, p[3] / 255f)).ToArray();
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] data = pixels.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).Select(v => (byte)Math.Round(v * 255)).ToArray();
            MemoryStream png = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }
    }

    // загрузка по http или file; при неудаче текст ошибки в error
    public class WWW
    {
        public string error;
        byte[] bytes;

        public WWW(string url)
        {
            try
            {
                // Downloads synchronously in the constructor; Unity's WWW works in the background
                // and is polled with isDone.
                bytes = url.StartsWith("file:") ? File.ReadAllBytes(new Uri(url).LocalPath) : new HttpClient().GetByteArrayAsync(url).Result;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(0, 0);
                t.LoadImage(bytes);
                return t;
            }
        }
    }

    public enum SystemLanguage
    {
        Czech, English, French, German, Portuguese, Russian, Slovak, Spanish, Ukrainian, Unknown
    }

    public static class Application
    {
        public static string loadedLevel;
        public static SystemLanguage systemLanguage = Enum.TryParse(CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out SystemLanguage l) ? l : SystemLanguage.Unknown;

        public static void LoadLevel(string name)
        {
            // Only records the name; Unity replaces the current scene.
            loadedLevel = name;
            Engine.Log("level " + name);
        }
    }

    public static class Time
    {
        public static float time;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier = Environment.MachineName;
    }

    // настройки игрока, хранятся в файле path
    public static class PlayerPrefs
    {
        public static string path = "PlayerPrefs.json";
        static Dictionary<string, string> values;

        public static void Load()
        {
            values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public static string GetString(string key)
        {
            return values.TryGetValue(key, out string value) ? value : string.Empty;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
            // Writes the file on every set; Unity writes on PlayerPrefs.Save or on quit.
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }

        public static int GetInt(string key)
        {
            // Parses the stored string, so a value set with SetString reads as an int; Unity keeps
            // the types apart and returns 0.
            int.TryParse(GetString(key), out int value);
            return value;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }
    }
}

namespace UnityEngine.UI
{
    public class InputField : Component
    {
        public string text = string.Empty;
    }
}
