// Stand-in for the XNA Framework 3.1 media namespace (Windows / Xbox 360 only), written for this project.
// The game imports Microsoft.Xna.Framework.Media but plays no music through it; the namespace needs one type.
namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// Has no members, unlike XNA's MediaPlayer, which plays songs.
    /// </summary>
    public static class MediaPlayer
    {
    }
}
