// Stand-in for the XNA Framework 3.1 storage (Xbox 360 hard drive / Windows user folder), written for this project
// from its callers. The device is the folder XnaStorage under the user's local application data; a container is
// one of its subfolders.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string _root;

        /// <summary>The device's folder is fixed when it is chosen.</summary>
        internal StorageDevice()
        {
            _root = Root;
        }

        private static string Root
        {
            get
            {
                string root = System.IO.Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                    "XnaStorage");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public long FreeSpace
        {
            get { return new DriveInfo(_root).AvailableFreeSpace; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            string path = System.IO.Path.Combine(_root, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string _path;

        internal StorageContainer(string path)
        {
            _path = path;
        }

        public string Path
        {
            get { return _path; }
        }

        public void Dispose()
        {
        }
    }
}
