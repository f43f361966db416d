// Stand-in for the XNA Framework 3.1 content pipeline (Windows / Xbox 360 only), written for this project from its callers.
using System;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Marks a field or property (public or not) the XML content reader sets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ContentSerializerAttribute : Attribute
    {
    }
}
