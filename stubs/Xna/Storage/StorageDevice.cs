// Stand-in for XNA 3.1 StorageDevice: a folder of this machine; each container is a sub-folder of it.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string folder;

        internal StorageDevice(string folder)
        {
            this.folder = folder ?? throw new ArgumentNullException(nameof(folder));
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            if (string.IsNullOrEmpty(titleName))
                throw new ArgumentNullException(nameof(titleName));
            string path = System.IO.Path.Combine(folder, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(this, titleName, path);
        }
    }
}
