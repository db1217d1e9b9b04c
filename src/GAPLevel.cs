/*
 * Sets up a level scene when it starts. If the core scene is not loaded, it first loads the core
 * and game scenes and then runs the shared setup. The setup initialises the stage and every Lua
 * script, builds name lookups for all props and sprites, publishes this level as ActiveLevel,
 * places the camera at the level's start position and size, and finally runs this object's own Lua
 * script.
 */
using System.Collections;
using MoonSharp.Interpreter;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(GAPLuaScript))]
public class GAPLevel : MonoBehaviour
{
    public string LevelName;
    public float LevelCameraStartX;
    public float LevelCameraStartY;
    public float LevelCameraSize = 16.875f;
    GAPLuaScript _script;
    Dictionary<string, GAPProp> _props = new Dictionary<string, GAPProp>();
    Dictionary<string, GAPSprite> _sprites = new Dictionary<string, GAPSprite>();

    /// <summary>
    /// Set only after the lookups are built, so readers see filled dictionaries; it becomes null
    /// again when the level is destroyed.
    /// </summary>
    public static GAPLevel ActiveLevel;

    void Awake()
    {
        // Takes the scene name, overriding any inspector value; it is later passed to
        // ForceCurrentLevel.
        LevelName = gameObject.scene.name;
        _script = GetComponent<GAPLuaScript>();
    }

    void OnDestroy()
    {
        ActiveLevel = null;
    }

    // Use this for initialization
    void Start()
    {
        // LEVEL COMPLETION / GAME START: Checks for Core and Game scene at the start of every Level.
        if (!GAPScene.CheckCoreSceneLoaded())
        {
            Debug.Log("Test mode scene scenario: No core scene, loading in _core & _game scenes.");
            StartCoroutine(LoadCoreAndGameScenes());
        }
        else
        {
            PostAllUnityScenesLoaded();
        }
    }

    IEnumerator LoadCoreAndGameScenes()
    {
        // If either load invokes its callback, this becomes false and the coroutine stops without
        // running the setup.
        bool progress = true;

        yield return GAPScene.LoadCoreScene(() =>
        {
            progress = false;
        });

        if (!progress)
        {
            yield break;
        }

        // The game scene is expected to be absent at this point; if a GAPGame already exists, the
        // coroutine logs an error and stops.
        if (FindObjectOfType<GAPGame>() != null)
        {
            Debug.LogError("Even in this editor mode we didn't expect the _game scene to be loaded");
            yield break;
        }

        yield return GAPScene.LoadGameScene(() =>
        {
            progress = false;
        });

        if (!progress)
        {
            yield break;
        }

        GAPScene.ForceCurrentLevel(LevelName);
        PostAllUnityScenesLoaded();
    }

    public bool TryGetProp(string name, out GAPProp prop)
    {
        return _props.TryGetValue(name, out prop);
    }

    public bool TryGetSprite(string name, out GAPSprite sprite)
    {
        return _sprites.TryGetValue(name, out sprite);
    }

    void PostAllUnityScenesLoaded()
    {
        GAPStage.Instance.Init();

        // Each script must be initialised before _script.OnExecute below, which refuses to run
        // otherwise; Initialise returns early for scripts that are already initialised.
        GAPLuaScript[] scripts = FindObjectsOfType<GAPLuaScript>();
        foreach (var s in scripts)
        {
            s.Initialise();
        }

        _props.Clear();
        GAPProp[] props = FindObjectsOfType<GAPProp>();
        foreach (var p in props)
        {
            // Keys are GameObject names, so two props with the same name make Dictionary.Add
            // throw, which halts the rest of the setup.
            _props.Add(p.gameObject.name, p);
        }

        _sprites.Clear();
        GAPSprite[] sprites = FindObjectsOfType<GAPSprite>();
        foreach (var s in sprites)
        {
            _sprites.Add(s.gameObject.name, s);
        }

        ActiveLevel = this;

        GAPCameraController controller = GAPCameraController.Instance;
        if (controller == null)
        {
            Debug.LogError("GAPCameraController not found.");
        }

        Camera cam = controller.GameCamera;
        if (cam == null)
        {
            Debug.LogError("Camera not found on camera controller.");
        }

        // Keeps the camera's current depth and takes only x and y from the level.
        float camZ = cam.transform.localPosition.z;
        controller.StopSwipePan();
        controller.SetToDefaults();
        controller.SetupCamera(new Vector3(LevelCameraStartX, LevelCameraStartY, camZ), Quaternion.identity, LevelCameraSize);

        if (_script != null)
        {
            // Runs without start or end callbacks, and still goes through the script's Lua focus
            // check.
            _script.OnExecute(null, null);
        }
    }
}
