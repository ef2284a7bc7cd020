// Stand-in for Unity's scene manager: one scene, the objects that the stand-in engine runs.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name;
    public GameObject[] GetRootGameObjects() => SceneManager.objects.ToArray();
}

public static class SceneManager
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    private static string activeName = "";

    public static Scene GetActiveScene() => new Scene { name = activeName };

    /// <summary>Empties the scene and stops all coroutines.</summary>
    public static void LoadScene(string sceneName)
    {
        foreach (var g in objects)
            g.destroyed = true;
        objects.Clear();
        Engine.StopAll();
        activeName = sceneName;
    }
}
