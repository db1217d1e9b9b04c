/*
 * Keeps its own record of which scenes are loaded additively and wraps Unity's asynchronous scene
 * loading in coroutines that enforce an order. The menu scene and the game scene exclude each
 * other, and level and doc scenes go on top of the game scene only while the menu is absent. All
 * state is static, so every caller shares one record, one current level, one current doc and one
 * busy flag that rejects overlapping loads and unloads. The coroutines must be run through
 * StartCoroutine or a nested yield. A rejected call logs an error and invokes onFail instead of
 * throwing.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GAPScene  {
    /// <summary>
    /// These names must match scene file names in the build settings, since LoadScene checks them
    /// with CheckSceneNameExists.
    /// </summary>
    static string CoreSceneName = "_core";
    static string GameSceneName = "_game";
    static string MenuSceneName = "_menu";
     
    /// <summary>
    /// Maps a scene name to whether this class considers it loaded. It is set true when a load
    /// completes and false when an unload completes; a missing key also means not loaded.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, bool> _levelStates = new System.Collections.Generic.Dictionary<string, bool>();
    /// <summary>
    /// Held for the whole of one LoadScene or UnloadScene, so only one such operation can run at a
    /// time.
    /// </summary>
    private static bool _busyWithSceneOperation = false;
    /// <summary>
    /// Null when no level is recorded. isLoaded treats null as not loaded, which is how the guards
    /// below read "no level".
    /// </summary>
    private static string _currentLevelLoaded = null;
    private static string _currentDocLoaded = null;

    public static string GetCurrentLoadedLevel() {
        return _currentLevelLoaded;
    }

    public static IEnumerator LoadCoreScene([CanBeNull]System.Action onFail) {
        yield return LoadScene(CoreSceneName, onFail);
    }

    /// <summary>
    /// Records a level as current and loaded without asking Unity to load anything, so
    /// LoadLevelScene then refuses until UnloadLevelScene runs.
    /// </summary>
    public static void ForceCurrentLevel(string name) {
        _currentLevelLoaded = name;
        _levelStates[name] = true;
    }

    /// <summary>
    /// Marks the menu as loaded in the record only; afterwards LoadGameScene and the level and doc
    /// loads refuse.
    /// </summary>
    public static void ForceMenuScene() {
        _levelStates[MenuSceneName] = true;
    }

    static bool isLoaded(string name) {
        if (name == null) {
            return false;
        }
        
        return _levelStates.ContainsKey(name) && _levelStates[name];
    }

    public static void InvokeAction(System.Action a) {
        if (a != null) {
            a();
        }
    }
    

    /// <summary>
    /// The game scene may load only when no menu and no level are recorded; the core scene is not
    /// checked here.
    /// </summary>
    public static IEnumerator LoadGameScene([CanBeNull]System.Action onFail) {
        if (isLoaded(MenuSceneName)) {
            Debug.LogError("Unload the menu scene first please!");
            InvokeAction(onFail);
            yield break;
        }
        
        if (isLoaded(_currentLevelLoaded)) {
            Debug.LogError("Unload the level scene first please! " + _currentLevelLoaded);
            InvokeAction(onFail);
            yield break;
        }
        
        yield return LoadScene(GameSceneName, onFail);
    }
    
    public static IEnumerator UnloadGameScene([CanBeNull]System.Action onFail) {
        
        if (isLoaded(MenuSceneName)) {
            Debug.LogError("This really shouldn't happen. Unload the menu scene first please!");
            InvokeAction(onFail);
            yield break;
        }
        
        if (isLoaded(_currentLevelLoaded)) {
            Debug.LogError("Unload the level scene first please! " + _currentLevelLoaded);
            InvokeAction(onFail);
            yield break;
        }

        yield return UnloadScene(GameSceneName, onFail);
    }
    
    public static IEnumerator LoadMenuScene([CanBeNull]System.Action onFail) {
        if (isLoaded(GameSceneName)) {
            Debug.LogError("Unload the game scene first please!");
            InvokeAction(onFail);
            yield break;
        }
        
        if (isLoaded(_currentLevelLoaded)) {
            Debug.LogError("Unload the level scene first please! " + _currentLevelLoaded);
            InvokeAction(onFail);
            yield break;
        }
        
        yield return LoadScene(MenuSceneName, onFail);
    }
    
    public static IEnumerator UnloadMenuScene([CanBeNull]System.Action onFail) {
        
        if (isLoaded(GameSceneName)) {
            Debug.LogError("This really shouldn't happen. Unload the game scene first please!");
            InvokeAction(onFail);
            yield break;
        }
        
        if (isLoaded(_currentLevelLoaded)) {
            Debug.LogError("This really shouldn't happen. Unload the level scene first please! " + _currentLevelLoaded);
            InvokeAction(onFail);
            yield break;
        }
        
        yield return UnloadScene(MenuSceneName, onFail);
    }

    /// <summary>
    /// Requires no current level, no menu, and the game scene recorded as loaded. For example,
    /// calling this straight after LoadMenuScene fails at the menu check without touching Unity.
    /// </summary>
    public static IEnumerator LoadLevelScene(string name, [CanBeNull]System.Action onFail) {
        
        if (isLoaded(_currentLevelLoaded)) {
            Debug.LogError("Unload the previous level scene first please!");
            InvokeAction(onFail);
            yield break;
        }
        if (isLoaded(MenuSceneName)) {
            Debug.LogError("This really shouldn't happen. Unload the menu scene first please!");
            InvokeAction(onFail);
            yield break;
        }
        if (!isLoaded(GameSceneName)) {
            Debug.LogError("Unable to find the game scene. It should be loaded before any level is loaded.");
            InvokeAction(onFail);
            yield break;
        }

        // LoadScene's failure callback only clears this flag. The caller's onFail is therefore
        // invoked once, below, and _currentLevelLoaded is set only after a successful load.
        bool progress = true;
        yield return LoadScene(name, () => {
            progress = false;
        });
        
        if (!progress) {
            InvokeAction(onFail);
            yield break;
        }
        
        _currentLevelLoaded = name;
    }
    

    public static IEnumerator UnloadLevelScene([CanBeNull]System.Action onFail) {
        if (!isLoaded(_currentLevelLoaded)) {
            Debug.LogError("We don't seem to have a level currently loaded??");
            InvokeAction(onFail);
            yield break;
        }

        if (isLoaded(MenuSceneName)) {
            Debug.LogError("Unload the menu scene first please!");
            InvokeAction(onFail);
            yield break;
        }
        if (!isLoaded(GameSceneName)) {
            Debug.LogError("Unable to find the game scene. It should still be loaded even when a level is unloaded.");
            InvokeAction(onFail);
            yield break;
        }
        
        bool progress = true;
        // Here the callback invokes onFail itself, which is why the failure branch below only
        // stops. On failure the level stays recorded as current.
        yield return UnloadScene(_currentLevelLoaded, () => {
            progress = false;
            if(onFail!=null){
                onFail();
            }
        });
        
        if (!progress) {
            yield break;
        }

        _currentLevelLoaded = null;
    }

    public static IEnumerator LoadDocScene(string name, [CanBeNull]System.Action onFail) {
        // Unlike levels, the doc guard tests _currentDocLoaded for null directly, and a doc can be
        // loaded while a level is also loaded.
        if (_currentDocLoaded != null) {
            Debug.LogError("Unload the previous doc first please!");
            InvokeAction(onFail);
            yield break;
        }
        if (isLoaded(MenuSceneName)) {
            Debug.LogError("This really shouldn't happen. Unload the menu scene first please!");
            InvokeAction(onFail);
            yield break;
        }
        if (!isLoaded(GameSceneName)) {
            Debug.LogError("Unable to find the game scene. It should be loaded before any doc is loaded.");
            InvokeAction(onFail);
            yield break;
        }

        bool progress = true;
        yield return LoadScene(name, () => {
            progress = false;
        });
        
        if (!progress) {
            InvokeAction(onFail);
            yield break;
        }
        
        _currentDocLoaded = name;
    }
    

    public static IEnumerator UnloadDocScene([CanBeNull]System.Action onFail) {
        if (!isLoaded(_currentDocLoaded)) {
            Debug.LogError("We don't seem to have a doc currently loaded??");
            InvokeAction(onFail);
            yield break;
        }

        if (isLoaded(MenuSceneName)) {
            Debug.LogError("Unload the menu scene first please!");
            InvokeAction(onFail);
            yield break;
        }
        if (!isLoaded(GameSceneName)) {
            Debug.LogError("Unable to find the game scene. It should still be loaded even when a doc is unloaded.");
            InvokeAction(onFail);
            yield break;
        }
        
        bool progress = true;
        // As with levels, onFail runs inside the callback, and _currentDocLoaded is cleared only
        // after Unity finishes unloading.
        yield return UnloadScene(_currentDocLoaded, () => {
            progress = false;
            InvokeAction(onFail);
        });
        
        if (!progress) {
            yield break;
        }

        _currentDocLoaded = null;
    }

    /// <summary>
    /// The checks run in order: already recorded, busy, already open in Unity, absent from the
    /// build. The first that fails logs, calls onFail and stops. For example, a second LoadScene
    /// for "_game" while the first is still loading fails at the busy check, because the record is
    /// not yet true.
    /// </summary>
    public static IEnumerator LoadScene(string name, [CanBeNull]System.Action onFail) {
        if (_levelStates.ContainsKey(name) && _levelStates[name]) {
            Debug.LogError("Scene already marked as loaded, please don't load it again? " + name);
            InvokeAction(onFail);
            yield break;
        }
        
        if (_busyWithSceneOperation) {
            Debug.LogError("Please don't call load scene during existing scene operation (loading/unloading)");
            InvokeAction(onFail);
            yield break;
        }

        // The flag is taken before the Unity checks, so each early exit below resets it before
        // returning. Leaving it set would block every later load and unload.
        _busyWithSceneOperation = true;

        if (SceneManager.GetSceneByName(name).IsValid()) {
            Debug.LogWarning("Scene " + name + " is already loaded. Please don't call this.");
            
            _busyWithSceneOperation = false;
            
            InvokeAction(onFail);
            yield break;
        }

        if (!GAPUtils.CheckSceneNameExists(name)) {
            Debug.LogError("Scene not found in build? Expected: " + name);
            
            _busyWithSceneOperation = false;
            
            InvokeAction(onFail);
            yield break;
        }

        // Additive mode keeps scenes that are already open, such as the core scene, in place.
        AsyncOperation op = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
        
        // Yielding null resumes the coroutine on the next frame, so this polls once per frame
        // until Unity reports completion.
        while (!op.isDone) {
            yield return null;
        }
        
        // The record changes only after completion. While the load runs, the busy flag is what
        // blocks a repeat.
        _levelStates[name] = true;
        _busyWithSceneOperation = false;
        yield break;
    }

    /// <summary>
    /// Mirrors LoadScene: the record must say loaded, no operation may be running, and Unity must
    /// have the scene open.
    /// </summary>
    public static IEnumerator UnloadScene(string name, [CanBeNull]System.Action onFail) {
        if (!_levelStates.ContainsKey(name) || !_levelStates[name]) {
            Debug.LogError("Scene is not marked as loaded? " + name);
            InvokeAction(onFail);
            yield break;
        }
        
        if (_busyWithSceneOperation) {
            Debug.LogError("Please don't call unload scene during existing scene operation (loading/unloading)");
            InvokeAction(onFail);
            yield break;
        }

        _busyWithSceneOperation = true;

        if (!SceneManager.GetSceneByName(name).IsValid()) {
            Debug.LogWarning("Scene " + name + " doesn't seem to be loaded. Please don't call this.");
            
            _busyWithSceneOperation = false;
            
            InvokeAction(onFail);
            yield break;
        }

        AsyncOperation op = SceneManager.UnloadSceneAsync(name);

        while (!op.isDone) {
            yield return null;
        }
        
        // Sets false instead of removing the key; isLoaded treats both the same.
        _levelStates[name] = false;
        _busyWithSceneOperation = false;

        yield break;
    }

    /// <summary>
    /// These queries ask Unity directly and can disagree with _levelStates, for example after
    /// DoLoadScene.
    /// </summary>
    public static bool CheckSceneLoaded(string sceneName) {
        Scene scene = SceneManager.GetSceneByName(sceneName);
        return scene.IsValid();
    }

    public static bool CheckCoreSceneLoaded() {
        Scene scene = SceneManager.GetSceneByName(CoreSceneName);
        return scene.IsValid();
    }

    public static bool CheckGameSceneLoaded() {
        Scene scene = SceneManager.GetSceneByName(GameSceneName);
        return scene.IsValid();
    }

    /// <summary>
    /// Loads with a caller-chosen mode and reports through onCompleted. It skips the busy flag and
    /// leaves _levelStates unchanged, so isLoaded and the guards above do not see scenes loaded
    /// this way.
    /// </summary>
    public static IEnumerator DoLoadScene(string name, LoadSceneMode mode, [CanBeNull]System.Action onCompleted, [CanBeNull]System.Action onFail) {
        if (SceneManager.GetSceneByName(name).IsValid()) {
            Debug.LogWarning("Scene " + name + " is already loaded. Please don't call this.");
            
            InvokeAction(onFail);
            yield break;
        }

        if (!GAPUtils.CheckSceneNameExists(name)) {
            Debug.LogError("Scene not found in build? Expected: " + name);
            
            InvokeAction(onFail);
            yield break;
        }

        AsyncOperation op = SceneManager.LoadSceneAsync(name, mode);
        
        while (!op.isDone) {
            yield return null;
        }
        
        InvokeAction(onCompleted);
        yield break;
    }

    /// <summary>
    /// Unloads without reading or updating _levelStates, so a scene recorded as loaded stays
    /// recorded afterwards.
    /// </summary>
    public static IEnumerator DoUnloadScene(string name, [CanBeNull]System.Action onCompleted, [CanBeNull]System.Action onFail) {
        if (!SceneManager.GetSceneByName(name).IsValid()) {
            Debug.LogWarning("Scene " + name + " doesn't seem to be loaded. Please don't call this.");
                    
            InvokeAction(onFail);
            yield break;
        }

        AsyncOperation op = SceneManager.UnloadSceneAsync(name);
        
        while (!op.isDone) {
            yield return null;
        }
        
        InvokeAction(onCompleted);
        yield break;
    }
}
