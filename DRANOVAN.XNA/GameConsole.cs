using DRANOVAN.XNA.Drawing.UI.Controls;

namespace DRANOVAN.XNA
{
    /// <summary>
    /// Messages for the player, shown by the console control that last grabbed the console.
    /// </summary>
    public static class GameConsole
    {
        /// <summary>
        /// Null until a console control takes it; WriteLine drops text until then.
        /// </summary>
        internal static ConsoleControl Output;

        public static void WriteLine(string text)
        {
            if (Output != null)
            {
                Output.AddLine(text);
            }
        }
    }
}
