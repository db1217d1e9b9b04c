// The host: plays the engine's part. It registers the scenes (built in code), loads the first one,
// runs frames and reads typed commands from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Number formatting and parsing use the invariant culture for both this thread and new
            // threads, so values print with '.' as the decimal point, including the vectors that
            // Inspect prints.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string first = "_menu";
            // "--data path" sets the data folder, converted to a full path, and any other argument
            // names the first scene. The last such argument wins: "--data out _debug" loads _debug
            // from the folder "out".
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) Application.persistentDataPath = System.IO.Path.GetFullPath(args[++i]);
                else first = args[i];
            }
            // The data folder is created before any scene loads.
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            Console.WriteLine("[Host] data folder: " + Application.persistentDataPath);
            Scenes.Register();
            SceneManager.LoadNow(first);

            // A background reader thread feeds standard-input lines into the queue. Being a
            // background thread, it does not keep the process alive; CompleteAdding at end of
            // input marks the queue finished.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            // Each pass waits for a command for up to one frame time, for example 16 ms at 1/60 s.
            // A command is echoed, run, followed by one frame, then given two frame times to
            // settle. With no command, one frame runs; once input has ended and the queue is
            // empty, the host quits.
            while (!EngineLoop.quitRequested)
            {
                if (lines.TryTake(out string command, (int)(Time.frameTime * 1000)))
                {
                    Console.WriteLine("> " + command);
                    // A failing command only prints its message, and the loop goes on.
                    try { Run(command.Trim()); }
                    catch (Exception e) { Console.WriteLine("[Host] " + e.Message); }
                    Frame();
                    Wait(2 * Time.frameTime);
                    continue;
                }
                else if (lines.IsCompleted) Application.Quit();
                Frame();
            }
            return 0;
        }

        static void Frame()
        {
            // EngineLoop.Frame runs before Input.EndFrame, so input set by a command is in place
            // while that frame runs.
            EngineLoop.Frame();
            Input.EndFrame();
        }

        static void Wait(float seconds)
        {
            // Runs one frame per step of frameTime, sleeping frameTime between frames; 0.5 s at
            // 1/60 s gives 30 frames. The loop stops early once quit is requested.
            for (float t = 0; t < seconds && !EngineLoop.quitRequested; t += Time.frameTime)
            {
                Frame();
                Thread.Sleep((int)(Time.frameTime * 1000));
            }
        }

        static void Run(string command)
        {
            // Only the first space splits the command. "type XPos hello world" gives the verb
            // "type" and the rest "XPos hello world", and the type case splits that again into the
            // object "XPos" and the text "hello world".
            string[] parts = command.Split(' ', 2);
            string verb = parts[0], rest = parts.Length > 1 ? parts[1] : string.Empty;
            switch (verb)
            {
                case "": break;
                case "wait": Wait(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                case "click": Click(Find(rest)); break;
                case "type":
                    {
                        string[] p = rest.Split(' ', 2);
                        GameObject go = Find(p[0]);
                        string text = p.Length > 1 ? p[1] : string.Empty;
                        // A TextMeshPro input field takes precedence; otherwise the object must
                        // have a legacy InputField.
                        if (go.GetComponent<TMP_InputField>() is TMP_InputField tmp) tmp.text = text;
                        else go.GetComponent<InputField>().text = text;
                        break;
                    }
                case "choose":
                    {
                        string[] p = rest.Split(' ');
                        // "choose ModeSelect 2" sets the dropdown's value to index 2, which is
                        // "Dialogue" in the demo's mode list.
                        Find(p[0]).GetComponent<Dropdown>().value = int.Parse(p[1]);
                        break;
                    }
                // The key name is parsed case-insensitively, so "key escape" and "key Escape" both
                // give KeyCode.Escape.
                case "key": Input.keysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
                case "drag":
                    {
                        float[] x = rest.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                        Drag(x[0], x[1]);
                        break;
                    }
                // Scrolling is applied at the centre of the screen, with the amount taken as a
                // float.
                case "scroll":
                    Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
                    Input.scrollWheel = float.Parse(rest, CultureInfo.InvariantCulture);
                    break;
                case "pinch":
                    {
                        float[] d = rest.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                        Pinch(d[0], d[1]);
                        break;
                    }
                // "pause on" broadcasts OnApplicationPause(true); any other text broadcasts false.
                case "pause": EngineLoop.Broadcast("OnApplicationPause", rest == "on"); break;
                case "show": Show(); break;
                // Unlike the other commands, inspect also searches inactive objects.
                case "inspect": Inspect(Find(rest, true)); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("[Host] unknown command: " + verb); break;
            }
        }

        static string Shown(GameObject go)
        {
            // Returns the first non-null text among TMP_Text, Text, TMP_InputField and InputField,
            // or null if the object has none of them.
            return go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<Text>()?.text
                ?? go.GetComponent<TMP_InputField>()?.text ?? go.GetComponent<InputField>()?.text;
        }

        static GameObject[] Active()
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).ToArray();
        }

        /// <summary>An active object by its name, else by the text it shows (a button by its label).</summary>
        static GameObject Find(string nameOrText, bool includeInactive = false)
        {
            // Two passes are made. The first matches the exact name, or a path ending in "/" plus
            // the argument, so "Templates/Option" matches "/Typewriter/Templates/Option". Only if
            // nothing matches does the second pass match the shown text, so a name match wins over
            // a text match.
            GameObject[] active = includeInactive ? EngineLoop.AllObjects.ToArray() : Active();
            GameObject go = active.FirstOrDefault(g => g.name == nameOrText || PathOf(g.transform).EndsWith("/" + nameOrText))
                ?? active.FirstOrDefault(g => Shown(g) == nameOrText);
            // The message says whether inactive objects were searched; Main prints it.
            if (go == null) throw new ArgumentException("no " + (includeInactive ? "" : "active ") + "object named or showing '" + nameOrText + "'");
            return go;
        }

        /// <summary>
        /// Builds the path recursively from the root, for example "/DemoCanvas/NextButton".
        /// </summary>
        static string PathOf(Transform t) { return t.parent == null ? "/" + t.name : PathOf(t.parent) + "/" + t.name; }

        static void Click(GameObject go)
        {
            Camera cam = Camera.main;
            // UI objects, or any object when there is no main camera, are clicked at the centre of
            // the screen. World objects are clicked at their position projected through the main
            // camera.
            Vector3 pos = go.transform is RectTransform || cam == null
                ? new Vector3(Screen.width / 2f, Screen.height / 2f)
                : cam.WorldToScreenPoint(go.transform.position);
            var data = new PointerEventData { position = pos, pressEventCamera = cam };
            // Down, up and click are sent in that order, each to the nearest object up the tree
            // that handles it.
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        /// <summary>Sends an event to the handlers of the nearest object up the tree that has one, as the event system does.</summary>
        static void Send<T>(GameObject go, Action<T> send)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                // Behaviours that are disabled or inactive are skipped, while components that are
                // not Behaviours are kept, because their cast to Behaviour gives null and null is
                // not false.
                T[] handlers = t.gameObject.GetComponents<T>().Where(h => (h as Behaviour)?.isActiveAndEnabled != false).ToArray();
                if (handlers.Length == 0) continue;
                foreach (T h in handlers)
                    try { send(h); } catch (Exception e) { Debug.LogException(e); }
                return;
            }
        }

        /// <summary>
        /// Presses at x1 at mid-height, runs one frame, then moves in 20 steps of one frame each to
        /// x2. For 100 to 800 each step moves 35 pixels. The held flag is cleared after the last
        /// step.
        /// </summary>
        static void Drag(float x1, float x2)
        {
            float y = Screen.height / 2f;
            Input.mousePosition = new Vector3(x1, y);
            Input.mouseDown[0] = Input.mouseHeld[0] = true;
            Frame();
            const int steps = 20;
            for (int i = 1; i <= steps; i++)
            {
                Input.mousePosition = new Vector3(x1 + (x2 - x1) * i / steps, y);
                Frame();
            }
            Input.mouseHeld[0] = false;
        }

        /// <summary>Two fingers on the screen's centre, spread from one distance apart to another.</summary>
        static void Pinch(float from, float to)
        {
            const int steps = 20;
            for (int i = 0; i <= steps; i++)
            {
                // half is half the current finger spacing. For 100 to 300, step 5 gives a spacing
                // of 150, so the fingers sit at centre ±75. The loop runs 21 frames, with Began on
                // the first and Moved on the rest.
                float half = (from + (to - from) * i / steps) / 2f;
                TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
                Input.touches = new[]
                {
                    new Touch { fingerId = 0, phase = phase, position = new Vector2(Screen.width / 2f - half, Screen.height / 2f) },
                    new Touch { fingerId = 1, phase = phase, position = new Vector2(Screen.width / 2f + half, Screen.height / 2f) },
                };
                Frame();
            }
            // Touches are emptied after the gesture so that no fingers stay down.
            Input.touches = new Touch[0];
        }

        static void Show()
        {
            foreach (GameObject go in Active())
            {
                string text = Shown(go);
                if (go.GetComponent<Button>() != null)
                {
                    // A button's label is the first non-empty text on the button or any of its
                    // descendants.
                    string label = go.GetComponentsInChildren<Transform>().Select(t => Shown(t.gameObject)).FirstOrDefault(s => !string.IsNullOrEmpty(s));
                    Console.WriteLine("[button] " + go.name + (go.GetComponent<Button>().interactable ? "" : " (not interactable)") + ": " + label);
                }
                else if (!string.IsNullOrEmpty(text) && go.transform.parent?.GetComponent<Button>() == null)
                    Console.WriteLine("[text] " + go.name + ": " + text);
            }
        }

        static void Inspect(GameObject go)
        {
            Transform t = go.transform;
            Console.WriteLine("[inspect] " + go.name + " scene=" + go.scene.name + " active=" + go.activeSelf + " position=" + t.position + " localPosition=" + t.localPosition + " localScale=" + t.localScale
                + (t is RectTransform r ? " anchoredPosition=" + r.anchoredPosition + " sizeDelta=" + r.sizeDelta : ""));
            // Skip(1) leaves out the first component, the Transform, whose values the header line
            // already prints.
            foreach (Component c in go.GetComponents<Component>().Skip(1))
            {
                Console.WriteLine("  " + c.GetType().Name);
                foreach (MemberInfo m in c.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Members declared on Object or Component are skipped. So are indexers,
                    // unreadable properties and any getter that throws.
                    if (m.DeclaringType == typeof(UnityEngine.Object) || m.DeclaringType == typeof(Component)) continue;
                    object value;
                    try
                    {
                        if (m is FieldInfo f) value = f.GetValue(c);
                        else if (m is PropertyInfo p && p.GetIndexParameters().Length == 0 && p.CanRead) value = p.GetValue(c);
                        else continue;
                    }
                    catch (Exception) { continue; }
                    Console.WriteLine("    " + m.Name + " = " + value);
                }
            }
        }
    }
}
