// Stand-in for the FXMaker effect package's NcAutoDestruct (an effect that destroys itself when it
// has played): an effect told to wait for its hit callback stays until the game destroys it.
namespace UnityEngine
{
    public class NcAutoDestruct : MonoBehaviour
    {
        bool waitFXCallback;
        public void SetWaitFXCallback(bool wait) { waitFXCallback = wait; }
    }
}
