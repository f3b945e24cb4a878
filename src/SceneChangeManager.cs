/*
 * Switches between the Outgame and Ingame scenes and adds numbered map scenes on top of Ingame. It
 * counts scene changes and remembers the scene that was left. A map's asset bundle, when present,
 * is loaded before its scene and kept in mapBundle until LoadOutGame unloads it.
 */
using UnityEngine;

public class SceneChangeManager : MonoBehaviour {

    static SceneChangeManager instance = null;
    public static SceneChangeManager Instance {
        get {
            if (!instance) {
                instance = FindObjectOfType<SceneChangeManager>();
            }
            return instance;
        }
    }

    string previousSceneName = string.Empty;
    public string PreviousSceneName {
        get {
            return previousSceneName;
        }
    }

    int numberOfSceneChanges = 0;
    public int NumberOfSceneChanges {
        get {
            return numberOfSceneChanges;
        }
    }

    /**
     * for Memory issue of Map
     * 
     */

    AssetBundle mapBundle = null;

    /// <summary>
    /// Unload(true) also unloads objects loaded from the bundle, freeing the map's memory before
    /// returning to Outgame. forceRestart reloads Outgame even when it is already active.
    /// </summary>
    public void LoadOutGame(bool forceRestart = false) {
        if(mapBundle != null) {
            mapBundle.Unload(true);
            mapBundle = null;
        }
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Outgame" || forceRestart) {
            numberOfSceneChanges++;
            previousSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            UnityEngine.SceneManagement.SceneManager.LoadScene("Outgame");
        }
    }

    public void LoadInGame() {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Ingame") {
            numberOfSceneChanges++;
            previousSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            UnityEngine.SceneManagement.SceneManager.LoadScene("Ingame");
        }
    }

    public void LoadMap(int mapID) {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Ingame") {
            // "D2" pads the id to two digits, so map 3 becomes "Map_03"; bundle lookups use the
            // lowercase form "map_03".
            string bundlePath = "Map_" + mapID.ToString("D2");

            AssetBundleManager.Instance.remoteFiles.Add(bundlePath.ToLower());

            if(AssetBundleManager.Instance.IsBundleExist(bundlePath.ToLower()))
            {
                mapBundle = AssetBundleManager.Instance.LoadAssetBundle(bundlePath.ToLower());
            }

            // Additive loading keeps Ingame's objects alive under the map; nothing loads unless
            // Ingame is the active scene.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Map_" + mapID.ToString("D2"), UnityEngine.SceneManagement.LoadSceneMode.Additive);
        }
    }
}
