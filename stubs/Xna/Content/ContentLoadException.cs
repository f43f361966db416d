// Stand-in for the XNA Framework 3.1 content pipeline (Windows / Xbox 360 only), written for this project from its callers.
using System;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }

        public ContentLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
