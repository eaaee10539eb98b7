// Stand-in for the MasterAudio plug-in (the namespace DarkTonic.MasterAudio): the gacha's result
// page names the namespace and calls nothing of it.
namespace DarkTonic.MasterAudio
{
    public class MasterAudio
    {
    }
}
