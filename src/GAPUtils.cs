/*
 * Static helpers for other code: null-safe visibility checks on stage, menu and blackscreen
 * singletons, a lookup of scene names in the build settings, and a dotted transform path.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GAPUtils : MonoBehaviour
{
    public static bool IsStageClear() {
        if (GAPStage.Instance != null && GAPStage.Instance.IsStageClear()) {
            return true;
        }

        return false;
    }
    
    public static bool IsStageDialogRegionVisible() {
        if (GAPStage.Instance != null && GAPStage.Instance.IsDialogRegionVisible()) {
            return true;
        }
        return false;
    }

    public static bool IsSettingsPanelVisible() {
        // isActiveAndEnabled is false when the component or its GameObject is inactive, so a
        // hidden menu counts as not visible.
        if (GAPInGameMenu.Instance != null && GAPInGameMenu.Instance.isActiveAndEnabled) {
            return true;
        }
        return false;
    }
    
    public static bool IsBlackscreenVisible() {
        if (GAPBlackscreen.ActiveBlackscreen != null && GAPBlackscreen.ActiveBlackscreen.isActiveAndEnabled) {
            return true;
        }

        return false;
    }

    public static bool AreSettingsVisible() {
        return IsSettingsPanelVisible();
    }

    public static bool CheckSceneNameExists(string name) {
        int sceneCount = SceneManager.sceneCountInBuildSettings;
        for (int sceneIndex = 0; sceneIndex < sceneCount; sceneIndex++) {
            string scenePath = SceneUtility.GetScenePathByBuildIndex(sceneIndex);
            int slash = scenePath.LastIndexOf("/");
            int dot = scenePath.LastIndexOf(".");

            // Keeps the text between the last slash and the last dot; for example,
            // "Assets/Scenes/_game.unity" gives "_game". That text is compared case-sensitively
            // with name.
            scenePath = scenePath.Substring(slash + 1, dot - slash - 1);

            if (name == scenePath) {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Recurses to the root first, so a Leaf under Child under Root yields "Root.Child.Leaf".
    /// </summary>
    public static string GetPath(Transform current) {
        if (current.parent == null)
            return current.name;
        return GetPath(current.parent) + "." + current.name;
    }
}
