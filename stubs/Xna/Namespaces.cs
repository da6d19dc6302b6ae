// Stand-in for the XNA Framework 3.1 namespaces that the game names in using lines but does not
// use; each holds one empty type so that the namespace exists.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide { }
}

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer { }
}

namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer { }
}
