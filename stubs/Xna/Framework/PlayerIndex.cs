// Stand-in for the XNA Framework 3.1 game types (Windows / Xbox 360 only), written for this project from its callers.

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }
}
