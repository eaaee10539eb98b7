// Stand-in for the Fast Shadows package's FS_ShadowSimple (a blob shadow drawn under an object):
// it draws nothing.
namespace UnityEngine
{
    public class FS_ShadowSimple : MonoBehaviour
    {
    }
}
