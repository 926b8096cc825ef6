// Stand-in for Unity's runtime services the scripts call: Time, Input, PlayerPrefs (kept in a
// file in the data folder), Debug, Application, Camera, WWW (a real HTTP request, sent to this
// machine when WWW_HOST is set) and the attributes SerializeField and Header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public class Time
    {
        public static float deltaTime => Engine.deltaTime;
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public class Input
    {
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>Host-side: the key counts as pressed during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            down.Add(key);
        }

        internal static void EndFrame()
        {
            down.Clear();
            pressed = released = false;
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        // One pointer (a finger or the left mouse button), moved by the host.
        private static bool held, pressed, released;

        /// <summary>Host-side: the pointer goes down at this screen point during the next frame.</summary>
        public static void PressPointer(Vector3 position)
        {
            mousePosition = position;
            held = pressed = true;
        }

        /// <summary>Host-side: the held pointer moves to this screen point.</summary>
        public static void MovePointer(Vector3 position)
        {
            mousePosition = position;
        }

        /// <summary>Host-side: the pointer comes up during the next frame.</summary>
        public static void ReleasePointer()
        {
            held = false;
            released = true;
        }

        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && pressed;
        public static bool GetMouseButtonUp(int button) => button == 0 && released;
        public static Vector3 mousePosition { get; private set; }
    }

    public class PlayerPrefs
    {
        private static Dictionary<string, string> values = new Dictionary<string, string>();
        private static string path;

        /// <summary>Host-side: the file that keeps the preferences across runs.</summary>
        public static void Load(string file)
        {
            path = file;
            values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                : new Dictionary<string, string>();
        }

        private static void Save()
        {
            if (path != null)
                File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }

        public static int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            return values.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static void SetInt(string key, int value)
        {
            values[key] = value.ToString();
            Save();
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
            Save();
        }
    }

    public class Debug
    {
        public static void Log(object message)
        {
            Engine.logs.Add(message?.ToString());
        }
    }

    public class Application
    {
        public static void OpenURL(string url)
        {
            Engine.openedUrls.Add(url);
        }

        public static void Quit()
        {
            Engine.quitRequested = true;
        }
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Objects)
                    if (go.activeInHierarchy && go.GetComponent<Camera>() is Camera c)
                        return c;
                return null;
            }
        }

        public float aspect { get; set; } = 0.5625f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;

        // A tall phone screen, the shape that aspect gives.
        public int pixelWidth => 1080;
        public int pixelHeight => 1920;

        /// <summary>The world point under a screen point, position.z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2 * orthographicSize / pixelHeight;
            return transform.position + new Vector3((position.x - pixelWidth / 2f) * unitsPerPixel, (position.y - pixelHeight / 2f) * unitsPerPixel, position.z);
        }
    }

    public class WWW
    {
        // No proxy: the only address ever asked is on this machine.
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>
        /// The request is made at once. With WWW_HOST (host:port) set, it goes to that address on
        /// this machine with the same path; without it the request fails, as it does offline.
        /// </summary>
        public WWW(string url)
        {
            string host = System.Environment.GetEnvironmentVariable("WWW_HOST");
            if (string.IsNullOrEmpty(host))
            {
                error = "Cannot resolve destination host";
                return;
            }

            try
            {
                Uri uri = new Uri(url);
                string local = "http://" + host + uri.PathAndQuery;
                HttpResponseMessage response = client.GetAsync(local).GetAwaiter().GetResult();
                text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                    error = ((int)response.StatusCode).ToString() + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public string error { get; }
        public string text { get; } = string.Empty;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}
