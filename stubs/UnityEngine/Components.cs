// Stand-in for Unity's built-in components and input (Camera, Screen, SpriteRenderer, Sprite, Collider2D,
// AudioSource, Animator, Canvas, CanvasGroup, Input, Touch, KeyCode) and the attributes the scripts use.
// Nothing is drawn or played: each keeps the state the scripts set and read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Renderer : Component
    {
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D { }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// This returns any Camera that FindObjectOfType finds, whereas Unity's Camera.main gives
        /// the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();

        float Aspect => (float)Screen.width / Screen.height;
        public Matrix4x4 projectionMatrix
        {
            get { float h = orthographicSize, w = h * Aspect; return Matrix4x4.Ortho(-w, w, -h, h, 0.3f, 1000f); }
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 vp = ScreenToViewportPoint(p);
            float h = orthographicSize, w = h * Aspect;
            Vector3 c = transform.position;
            return new Vector3(c.x + (vp.x * 2 - 1) * w, c.y + (vp.y * 2 - 1) * h, c.z + p.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * Aspect;
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2 * w) + 0.5f, (p.y - c.y) / (2 * h) + 0.5f, p.z - c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 vp = WorldToViewportPoint(p);
            return new Vector3(vp.x * Screen.width, vp.y * Screen.height, vp.z);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, writable fields in this stub; Unity's Screen.width and Screen.height
        /// are read-only properties giving the current screen size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        float startedAt = -1f;

        public bool isPlaying => startedAt >= 0 && (loop || (clip != null && Time.unscaledTime - startedAt < clip.length));
        public void Play() { startedAt = Time.unscaledTime; }
        public void Stop() { startedAt = -1f; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        string state;
        public void Play(string stateName) { state = stateName; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public void StopPlayback() { }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
        /// <summary>
        /// This is empty in this stub; Unity's version forces all canvases to update their layout.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>Input state, set by the host each frame.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static readonly bool[] mouseHeld = new bool[3];
        public static readonly bool[] mouseDown = new bool[3];
        public static Vector3 mousePosition;
        public static float scrollWheel;
        public static Touch[] touches = new Touch[0];
        public static bool multiTouchEnabled;

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButton(int button) { return mouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
        /// <summary>
        /// Only the scroll wheel is read here, and any other axis gives 0 in this stub. Unity reads
        /// whatever axes are set up in the Input Manager and throws for a name that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? scrollWheel : 0f; }
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) { return touches[index]; }

        /// <summary>Clears what lasts one frame only (key and button presses, the wheel).</summary>
        public static void EndFrame()
        {
            keysDown.Clear();
            Array.Clear(mouseDown, 0, mouseDown.Length);
            scrollWheel = 0f;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
}
