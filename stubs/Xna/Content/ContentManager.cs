// Stand-in for the XNA Framework 3.1 content pipeline (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Reads assets from RootDirectory (relative to the program's folder): Texture2D from name.png, SpriteFont from
    /// name.spritefont, anything else from name.xml in XNA's XML content form. One instance per asset name.
    /// </summary>
    public class ContentManager
    {
        private readonly Dictionary<string, object> _assets = new Dictionary<string, object>();

        /// <summary>
        /// XNA's ContentManager has public constructors that take an IServiceProvider and,
        /// optionally, a root directory; this one is internal, takes nothing, and starts with an
        /// empty RootDirectory.
        /// </summary>
        internal ContentManager()
        {
            RootDirectory = string.Empty;
        }

        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            object asset;
            if (!_assets.TryGetValue(name, out asset))
            {
                asset = Read(name, typeof(T));
                _assets[name] = asset;
            }
            if (!(asset is T))
            {
                throw new ContentLoadException("Error loading \"" + name + "\": the asset is a " + asset.GetType().FullName + ", not a " + typeof(T).FullName);
            }
            return (T)asset;
        }

        public virtual void Unload()
        {
            // The cache is only cleared and nothing is disposed, unlike XNA, whose Unload also
            // disposes every disposable asset it loaded.
            _assets.Clear();
        }

        #region Readers
        private object Read(string name, Type type)
        {
            string extension = type == typeof(Texture2D) ? ".png" : (type == typeof(SpriteFont) ? ".spritefont" : ".xml");
            string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, name + extension);
            if (!File.Exists(path))
            {
                throw new ContentLoadException("Error loading \"" + name + "\". File not found: " + path);
            }
            try
            {
                if (type == typeof(Texture2D))
                {
                    return ReadTexture(path, name);
                }
                if (type == typeof(SpriteFont))
                {
                    return ReadFont(path);
                }
                return XmlContentReader.Read(path);
            }
            catch (Exception ex)
            {
                throw new ContentLoadException("Error loading \"" + name + "\": " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Width and height from the PNG header (IHDR, big-endian, bytes 16 to 23).
        /// </summary>
        private static Texture2D ReadTexture(string path, string name)
        {
            byte[] header = new byte[24];
            using (FileStream stream = File.OpenRead(path))
            {
                stream.ReadExactly(header, 0, header.Length);
            }
            int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
            int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
            return new Texture2D(name, width, height);
        }

        private static SpriteFont ReadFont(string path)
        {
            XElement asset = XDocument.Load(path).Root.Element("Asset");
            XElement spacing = asset.Element("Spacing");
            return new SpriteFont(float.Parse(asset.Element("Size").Value, CultureInfo.InvariantCulture),
                                  spacing == null ? 0f : float.Parse(spacing.Value, CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
