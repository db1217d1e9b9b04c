/*
 * Reads, writes and deletes JSON save records under Application.persistentDataPath, using Unity's
 * JsonUtility in both directions. Every path argument is joined to persistentDataPath by plain
 * string concatenation, so it must start with a separator, as CurrentSaveLocation does.
 * SaveToCurrent is the main entry. It checks that GAPScene, Unity's scene manager and the single
 * GAPLevel in the scene all agree on the level name, then builds a record and passes it to
 * WriteSave. Failures are logged and reported as null or false returns, except for exceptions
 * thrown by the file or JSON calls themselves.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

[Serializable]
public class GAPSave  {
    /// <summary>
    /// The leading slash supplies the separator when this is appended to persistentDataPath.
    /// </summary>
    public const string CurrentSaveLocation = "/currentSave.json";
    public string playerId;
    public string scene;
    public string version = "0001";
    /// <summary>
    /// JsonUtility cannot serialize a Dictionary, so bool variables are kept as two parallel lists.
    /// bool_names[i] belongs to bool_values[i], and both lists must keep the same length and order.
    /// </summary>
    [SerializeField] public List<string> bool_names = new List<string>();
    [SerializeField] public List<bool> bool_values = new List<bool>();

    public static bool CurrentSaveExists() {
        return FileExists(CurrentSaveLocation);
    }

    public static GAPSave ReadSave(string path) {
        var dataPath = Application.persistentDataPath + path;
        Debug.Log("Reading from: " + dataPath);

        if (!File.Exists(dataPath)) {
            Debug.LogError("File not found: " + dataPath);
            return null;
        }
        
        var dataAsJson = File.ReadAllText(dataPath);

        if (dataAsJson == null) {
            Debug.LogError("File found, but unable to read text: " + dataPath);
            return null;
        }
        
        // Malformed JSON makes FromJson throw rather than return null.
        return JsonUtility.FromJson<GAPSave>(dataAsJson);
    }

    public static GAPSave LoadJSONString(string jsonStr) {
        return JsonUtility.FromJson<GAPSave>(jsonStr);
    }

    public static bool WriteSave(string path, GAPSave save) {
        if (save == null) {
            Debug.LogError("Save object is null");
            return false;
        }

        if (string.IsNullOrEmpty(path)) {
            Debug.LogError("Save path is null");
            return false;
        }

        var jsonStr = JsonUtility.ToJson(save);
        if (jsonStr == null) {
            return false;
        }
        
        var dataPath = Application.persistentDataPath + path;
        Debug.Log("Writing to: " + dataPath);
        Debug.Log(jsonStr);

        // This overwrites any existing file at that path. Exceptions from the write are not
        // caught, so the true below is reached only on success.
        File.WriteAllText(dataPath, jsonStr);
        return true;
    }

    public static string GetJSONString(GAPSave save) {
        if (save == null) {
            Debug.LogError("Save object is null");
            return null;
        }
        
        return JsonUtility.ToJson(save);
    }

    public static bool FileExists(string path) {
        var dataPath = Application.persistentDataPath + path;
        return File.Exists(dataPath);
    }

    public static void DeleteFile(string path) {
        var dataPath = Application.persistentDataPath + path;
        if (!File.Exists(dataPath)) {
            Debug.LogError("File not found: " + dataPath);
            return;
        }

        Debug.Log("Deleting file: " + dataPath);
        File.Delete(dataPath);
    }
    
    public static void SaveToCurrent(string playerId, string levelName, Dictionary<string, bool> boolVariables) {
        if (boolVariables == null) {
            Debug.LogError("boolVariables must not be null");
            return;
        }
        
        // The level must be the one GAPScene recorded through LoadLevelScene or ForceCurrentLevel,
        // and Unity must also report it as open. Either mismatch aborts without writing.
        if (GAPScene.GetCurrentLoadedLevel() != levelName) {
            Debug.LogError("Suggested level is not marked as loaded in gap scenemanager: " + levelName);
            return;
        }

        if (!GAPScene.CheckSceneLoaded(levelName)) {
            Debug.LogError("Suggested level is not listed as loaded in unity scenemanager: " + levelName);
            return;
        }

        // Exactly one GAPLevel must exist and its LevelName must equal levelName, so the saved
        // scene always matches the checked level.
        GAPLevel[] levels = UnityEngine.Object.FindObjectsOfType<GAPLevel>();
        
        if (levels.Length > 1) {
            Debug.LogError("Can't save, multiple GAP levels found");
            return;
        } else if (levels.Length == 0) {
            Debug.LogError("Can't save, no GAP levels found");
            return;
        } else if (levels[0].LevelName == null ) {
            Debug.LogError("Can't save, gap level name is null");
            return;
        } else if (levels[0].LevelName != levelName ) {
            Debug.LogError("Gap level name doesn't contain the expected level name.");
            return;
        }
        
        GAPSave save = new GAPSave();
        save.scene = levels[0].LevelName;
        
        if (playerId == null) {
            Debug.LogWarning("PlayerId is null? This should not be the case.");
            playerId = "PlayerId in GAPSession was null";
        }
        
        save.playerId = playerId;
        
        // Convert boolvariables to List.
        foreach( var item in boolVariables) {
            save.bool_names.Add( item.Key );
            save.bool_values.Add( item.Value );
        }
        
        // The bool returned by WriteSave is discarded, so a failed write shows up only in the log.
        WriteSave(CurrentSaveLocation, save);
    }
    
    
}
