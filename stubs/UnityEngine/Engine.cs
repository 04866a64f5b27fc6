// Stand-in for the Unity engine: the player loop, the pointer and input that the host drives,
// and the small engine services the scripts call.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the stand-in: it loads a scene, steps the loop and carries the pointer.
    /// </summary>
    public static class Engine
    {
        static List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static List<(double due, Action run)> timers = new List<(double due, Action run)>();
        static double now;
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();

        /// <summary>
        /// Set by Application.Quit; the host ends its loop.
        /// </summary>
        public static bool quit;

        /// <summary>
        /// Drops the previous scene's scripts, timers and input before a new scene is built.
        /// </summary>
        public static void LoadScene()
        {
            scripts.Clear();
            timers.Clear();
            keys.Clear();
            quit = false;
        }

        internal static void Add(MonoBehaviour script)
        {
            scripts.Add(script);
            if (script.gameObject.activeInHierarchy)
            {
                script.Method("Awake")?.Invoke();
            }
        }

        internal static void Schedule(float delay, Action run)
        {
            timers.Add((now + delay, run));
        }

        /// <summary>
        /// One frame: Start then Update for the active scripts, then every Invoke and coroutine
        /// that falls due within the seconds passed, in time order.
        /// </summary>
        public static void Step(float seconds)
        {
            foreach (MonoBehaviour script in scripts.ToArray())
            {
                if (!script.gameObject.activeInHierarchy) continue;
                if (!script.started)
                {
                    script.started = true;
                    script.Method("Start")?.Invoke();
                }
                script.Method("Update")?.Invoke();
            }
            keys.Clear();

            double end = now + seconds;
            while (true)
            {
                int next = -1;
                for (int i = 0; i < timers.Count; i++)
                {
                    if (timers[i].due <= end && (next == -1 || timers[i].due < timers[next].due)) next = i;
                }
                if (next == -1) break;

                (double due, Action run) timer = timers[next];
                timers.RemoveAt(next);
                now = timer.due;
                timer.run();
            }
            now = end;
        }

        /// <summary>
        /// The key is down during the next frame.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            keys.Add(key);
        }

        /// <summary>
        /// The pointer: reaches a Button or Toggle only when it is active in the hierarchy and no
        /// CanvasGroup above it has blocksRaycasts off.
        /// </summary>
        public static void Click(GameObject target)
        {
            if (!target.activeInHierarchy) return;
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.blocksRaycasts) return;
            }
            target.GetComponent<UI.Selectable>()?.Press();
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.keys.Contains(key);
        }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public enum RuntimePlatform
    {
        Android = 11
    }

    /// <summary>
    /// Plays the Android player, the platform Mine.Update's back key is written for.
    /// </summary>
    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static void Quit()
        {
            Engine.quit = true;
        }
    }

    /// <summary>
    /// Loads NAME from any file NAME.* under the Resources folder beside the running program.
    /// </summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string name = Path.GetFileName(path);
            if (!Directory.Exists(folder) || Directory.GetFiles(folder, name + ".*").Length == 0) return null;
            return new AudioClip { name = name };
        }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// The speaker: prints the clip's name.
    /// </summary>
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine("sound: " + clip.name);
        }
    }

    public class CanvasGroup : Component
    {
        public bool blocksRaycasts = true;
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return random.Next(minInclusive, maxExclusive);
        }
    }

    public static class Mathf
    {
        public static float Floor(float f)
        {
            return (float)Math.Floor(f);
        }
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

        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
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

        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
    }
}
