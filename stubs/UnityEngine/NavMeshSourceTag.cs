// Stand-in for the Unity engine: NavMeshSourceTag, Unity's NavMesh sample component marking a nav mesh source (it does nothing here).
public class NavMeshSourceTag : UnityEngine.MonoBehaviour
{
}
