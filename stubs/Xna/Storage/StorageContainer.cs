// Stand-in for XNA 3.1 StorageContainer: a sub-folder of the device's folder.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(StorageDevice device, string titleName, string path)
        {
            StorageDevice = device;
            TitleName = titleName;
            Path = path;
        }

        public string Path { get; }

        public StorageDevice StorageDevice { get; }

        public string TitleName { get; }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
