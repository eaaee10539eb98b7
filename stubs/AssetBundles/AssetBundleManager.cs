// Stand-in for the AssetBundle Manager package (the namespace AssetBundles): the game loads its
// bundles through its own AssetManager, so nothing of the package is called.
namespace AssetBundles
{
    public class AssetBundleManager
    {
    }
}
