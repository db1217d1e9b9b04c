// Helpers the scene builders use to make objects and wire them as a scene file would.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static class Build
    {
        public static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            if (!active) go.SetActive(false);
            return go;
        }

        public static GameObject Ui(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            if (!active) go.SetActive(false);
            return go;
        }

        public static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

        public static TextMeshProUGUI Tmp(string name, Transform parent, string text = "")
        {
            var t = Ui(name, parent).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        public static Text Label(string name, Transform parent, string text = "")
        {
            var t = Ui(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        /// <summary>A button with an Image and a TextMeshPro label child; onClick is wired as the scene's listener.</summary>
        public static Button Btn(string name, Transform parent, string label, UnityAction onClick = null, bool active = true)
        {
            GameObject go = Ui(name, parent, active);
            go.AddComponent<Image>();
            Button b = go.AddComponent<Button>();
            Tmp("Text", go.transform, label);
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>A button whose label is a UI Text, as the engine demo's buttons are.</summary>
        public static Button TextBtn(string name, Transform parent, string label)
        {
            GameObject go = Ui(name, parent);
            go.AddComponent<Image>();
            Button b = go.AddComponent<Button>();
            Label("Text", go.transform, label);
            return b;
        }

        public static AudioSource Sound(GameObject go, string clip)
        {
            AudioSource s = go.AddComponent<AudioSource>();
            s.playOnAwake = false;
            s.clip = Resources.Load<AudioClip>(clip);
            return s;
        }

        /// <summary>Sets a serialized field that is not public, as the inspector does.</summary>
        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
