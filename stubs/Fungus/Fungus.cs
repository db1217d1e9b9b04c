// Stand-in for the Fungus storytelling library: the members this project calls (LuaEnvironment on
// MoonSharp with a Resources-based require, LuaEnvironmentInitializer, LuaBindings, Character, Writer,
// WriterAudio, DialogInput, View, iTween). Written from this project's callers; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fungus
{
    /// <summary>Finds Lua modules in Resources as Lua/NAME.</summary>
    public class ResourcesScriptLoader : ScriptLoaderBase
    {
        static TextAsset Find(string name) { return Resources.Load<TextAsset>("Lua/" + name); }
        public override bool ScriptFileExists(string name) { return Find(name) != null; }
        public override object LoadFile(string file, Table globalContext) { return Find(file)?.text; }
        public override string ResolveModuleName(string modname, Table globalContext) { return ScriptFileExists(modname) ? modname : null; }
    }

    public abstract class LuaEnvironmentInitializer : MonoBehaviour
    {
        public abstract void Initialize();
        public abstract string PreprocessScript(string input);
    }

    /// <summary>Binds objects under plain global names, as a scene's Fungus LuaBindings does.</summary>
    public class LuaBindings : LuaEnvironmentInitializer
    {
        public LuaEnvironment LuaEnvironment;
        public List<string> Keys = new List<string>();
        public List<UnityEngine.Object> Objects = new List<UnityEngine.Object>();

        public override void Initialize()
        {
            for (int i = 0; i < Keys.Count; i++)
                LuaEnvironment.Interpreter.Globals[Keys[i]] = Objects[i];
        }
        public override string PreprocessScript(string input) { return input; }
    }

    public class LuaEnvironment : MonoBehaviour
    {
        public Script Interpreter { get; private set; }

        void Awake()
        {
            UserData.RegistrationPolicy = MoonSharp.Interpreter.Interop.InteropRegistrationPolicy.Automatic;
            Interpreter = new Script(CoreModules.Preset_Complete);
            Interpreter.Options.ScriptLoader = new ResourcesScriptLoader();
            Interpreter.Options.DebugPrint = s => Debug.Log(s);
            foreach (LuaEnvironmentInitializer init in GetComponents<LuaEnvironmentInitializer>()) init.Initialize();
        }

        public Closure LoadLuaFunction(string luaString, string friendlyName)
        {
            foreach (LuaEnvironmentInitializer init in GetComponents<LuaEnvironmentInitializer>()) luaString = init.PreprocessScript(luaString);
            try
            {
                return Interpreter.LoadString(luaString, null, friendlyName).Function;
            }
            catch (InterpreterException e)
            {
                Debug.LogError(friendlyName + ": " + e.DecoratedMessage);
                return null;
            }
        }

        public void RunLuaFunction(Closure fn, bool runAsCoroutine, Action<DynValue> onComplete = null)
        {
            if (fn == null) { onComplete?.Invoke(DynValue.Nil); return; }
            if (!runAsCoroutine)
            {
                DynValue result = DynValue.Nil;
                try { result = fn.Call(); }
                catch (InterpreterException e) { Debug.LogError(e.DecoratedMessage); }
                onComplete?.Invoke(result);
                return;
            }
            StartCoroutine(RunLuaCoroutine(Interpreter.CreateCoroutine(DynValue.NewClosure(fn)).Coroutine, onComplete));
        }

        IEnumerator RunLuaCoroutine(MoonSharp.Interpreter.Coroutine co, Action<DynValue> onComplete)
        {
            DynValue result = DynValue.Nil;
            while (true)
            {
                try { result = co.Resume(); }
                catch (InterpreterException e) { Debug.LogError(e.DecoratedMessage); result = DynValue.Nil; break; }
                if (co.State == CoroutineState.Dead) break;
                IEnumerator wait = result.Type == DataType.UserData ? result.UserData.Object as IEnumerator : null;
                if (wait != null) yield return StartCoroutine(wait);
                else yield return null;
            }
            onComplete?.Invoke(result);
        }
    }

    public class Character : MonoBehaviour
    {
        public List<Sprite> Portraits = new List<Sprite>();
        public List<Sprite> Outlines = new List<Sprite>();
        public Color NameColor = Color.white;
        public AudioClip SoundEffect;

        public Sprite GetPortrait(string portraitName) { return Portraits.FirstOrDefault(s => s != null && s.name == portraitName); }
        public Sprite GetOutline(string outlineName) { return Outlines.FirstOrDefault(s => s != null && s.name == outlineName); }
    }

    public interface IDialogInputListener
    {
        void OnNextLineEvent();
    }

    /// <summary>A click on this object, unless input is ignored, tells every listener below it to go on.</summary>
    public class DialogInput : MonoBehaviour, IPointerClickHandler
    {
        public bool ignoreAllInput;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (ignoreAllInput) return;
            foreach (IDialogInputListener listener in GetComponentsInChildren<IDialogInputListener>()) listener.OnNextLineEvent();
        }
    }

    public class WriterAudio : MonoBehaviour
    {
        public void OnVoiceover(AudioClip voiceOverClip)
        {
            AudioSource source = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
            source.clip = voiceOverClip;
            source.Play();
        }
    }

    /// <summary>
    /// Types text into the Text or TextMeshProUGUI on its object a few characters a frame, then waits for
    /// input when asked; it counts as writing until then.
    /// </summary>
    public class Writer : MonoBehaviour, IDialogInputListener
    {
        public int CharactersPerFrame = 2;
        public WriterAudio AttachedWriterAudio { get; set; }
        public bool IsWriting { get; private set; }
        public bool IsWaitingForInput { get; private set; }
        bool stopRequested, inputReceived;

        string Shown
        {
            get { TMP_Text tmp = GetComponent<TMP_Text>(); return tmp != null ? tmp.text : GetComponent<Text>()?.text ?? string.Empty; }
            set { TMP_Text tmp = GetComponent<TMP_Text>(); if (tmp != null) tmp.text = value; else { Text t = GetComponent<Text>(); if (t != null) t.text = value; } }
        }

        /// <summary>
        /// In this stub, isArabic, stopAudio, waitForVO and audioClip are not used, and the content
        /// is typed exactly as given. The Fungus Writer acts on these arguments and on markup tags
        /// in the text.
        /// </summary>
        public IEnumerator Write(string content, bool isArabic, bool clear, bool waitForInput, bool stopAudio, bool waitForVO, AudioClip audioClip = null, Action onComplete = null)
        {
            stopRequested = false;
            inputReceived = false;
            IsWriting = true;
            string start = clear ? string.Empty : Shown;
            for (int i = 0; i <= content.Length && !stopRequested && !inputReceived; i += CharactersPerFrame)
            {
                Shown = start + content.Substring(0, Math.Min(i, content.Length));
                yield return null;
            }
            Shown = start + content;
            if (waitForInput && !stopRequested)
            {
                inputReceived = false;
                IsWaitingForInput = true;
                while (!inputReceived && !stopRequested) yield return null;
                IsWaitingForInput = false;
            }
            IsWriting = false;
            stopRequested = false;
            onComplete?.Invoke();
        }

        public void Stop() { if (IsWriting || IsWaitingForInput) stopRequested = true; }
        public void OnNextLineEvent() { inputReceived = true; }
    }

    /// <summary>A marker whose transform gives a position.</summary>
    public class View : MonoBehaviour { }

    public static class iTween
    {
        /// <summary>
        /// This has an empty body in this stub, so nothing is stopped, whereas iTween.Stop stops
        /// the iTweens running on the target object.
        /// </summary>
        public static void Stop(GameObject target) { }
    }
}
