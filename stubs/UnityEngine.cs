// Stand-in for the Unity engine: only the members that the mod and the game stand-in call, plus
// Engine, the host's part (running frames and pressing keys), which Unity itself does in a game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> s_live = new List<Object>();
        internal bool m_destroyed;
        internal bool m_keep;

        public string name { get; set; }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return s_live.OfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            // sortMode is ignored here, and objects come back in creation order, while Unity sorts
            // them by instance ID when asked to.
            return s_live.OfType<T>().ToArray();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            target.m_keep = true;
            if (target is Component c) c.gameObject.m_keep = true;
        }

        public static void Destroy(Object target)
        {
            if (IsNull(target)) return;
            if (target is GameObject go)
            {
                foreach (var c in go.m_components.ToArray()) Destroy(c);
            }
            else if (target is MonoBehaviour)
            {
                Engine.Call(target, "OnDestroy");
            }
            // Destruction takes effect at once in this stub, unlike Unity, which destroys the
            // object after the current Update loop, so there it still compares as non-null for the
            // rest of that loop.
            target.m_destroyed = true;
            s_live.Remove(target);
        }
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            s_live.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            c.name = name;
            m_components.Add(c);
            s_live.Add(c);
            // Unity calls Awake as the component is added.
            Engine.Call(c, "Awake");
            // No OnEnable or Start follows in this stub; Unity calls OnEnable right after Awake
            // and calls Start before the component's first Update.
            return c;
        }

        public T GetComponent<T>()
        {
            return m_components.Where(c => !c.m_destroyed).OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>
        /// Any Camera counts here, the first one created; Unity's Camera.main returns the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindFirstObjectByType<Camera>();

        /// <summary>An orthographic camera: the screen's centre is the camera's position.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            Vector3 at = transform.position;
            return new Vector3(at.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                at.y + (position.y - Screen.height / 2f) * unitsPerPixel, at.z + position.z);
        }
    }

    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1f };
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

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp01(float value) => Math.Min(1f, Math.Max(0f, value));
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Application
    {
        public static bool isFocused { get; internal set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed in this stub; Unity reports the size of the current window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        /// <summary>True during the frame in which the key went down.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return s_down.Contains(key);
        }
    }

    /// <summary>Immediate-mode GUI: what is drawn during OnGUI is kept until the next frame.</summary>
    public static class GUI
    {
        public struct Drawn
        {
            public Rect rect;
            public string text;
            public Color color;
        }

        public static Color color { get; set; } = Color.white;

        /// <summary>Every label drawn during the last frame's OnGUI calls, in order.</summary>
        public static List<Drawn> drawn { get; } = new List<Drawn>();

        public static void Label(Rect position, string text)
        {
            drawn.Add(new Drawn { rect = position, text = text, color = color });
        }
    }

    /// <summary>
    /// The host's part of the stand-in: Unity runs this loop itself in a real game.
    /// </summary>
    public static class Engine
    {
        private static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();

        /// <summary>The key goes down in the next frame and is up again after it.</summary>
        public static void PressKey(KeyCode key)
        {
            lock (s_pressed) s_pressed.Add(key);
        }

        /// <summary>Advances the clocks, then calls Update and OnGUI on every live MonoBehaviour.</summary>
        public static void RunFrame(float deltaTime)
        {
            lock (s_pressed)
            {
                Input.s_down.Clear();
                Input.s_down.UnionWith(s_pressed);
                s_pressed.Clear();
            }
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (var b in Object.s_live.OfType<MonoBehaviour>().ToArray())
            {
                if (b && b.enabled) Call(b, "Update");
            }
            GUI.drawn.Clear();
            GUI.color = Color.white;
            // OnGUI runs once per frame here; Unity may call it several times a frame, once per
            // GUI event.
            foreach (var b in Object.s_live.OfType<MonoBehaviour>().ToArray())
            {
                if (b && b.enabled) Call(b, "OnGUI");
            }
        }

        internal static void Call(object target, string method)
        {
            var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            try
            {
                m?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine($"Exception in {target.GetType().Name}.{method}: {e.InnerException}");
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene s_active = new Scene { name = "MainMenu" };

        public static Scene GetActiveScene()
        {
            return s_active;
        }

        /// <summary>Destroys every object not kept across loads, then makes the scene active.</summary>
        public static void LoadScene(string sceneName)
        {
            // In this stub the old objects are destroyed and the new scene becomes active during
            // the call, and the named scene brings no objects of its own; Unity finishes LoadScene
            // in the next frame.
            foreach (var o in Object.s_live.ToArray())
            {
                if (!o.m_keep && (!(o is Component c) || !c.gameObject.m_keep)) Object.Destroy(o);
            }
            s_active = new Scene { name = sceneName };
        }
    }
}
