// Stand-in for the Unity engine: SceneManager; the scenes are the builders the host registered with Engine.
namespace UnityEngine.SceneManagement;

public enum LoadSceneMode
{
    Single,
    Additive
}

// A load happens at the end of the frame: all but DontDestroyOnLoad objects are destroyed, then the builder runs.
public static class SceneManager
{
    public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.request_scene(sceneName);
}
