// Stand-in for XNA 3.1 ContentManager: data assets are XML read with XmlSerializer; textures and effects are blank placeholders; models come from XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        // Size of the placeholder textures (no art is shipped).
        const int PlaceholderSize = 64;

        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, string.Empty) { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException(nameof(serviceProvider));
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory ?? string.Empty;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        internal GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service =
                    ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                return service?.GraphicsDevice;
            }
        }

        // Loads once per asset name; later calls give back the same object.
        public virtual T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
                throw new ArgumentNullException(nameof(assetName));
            string key = assetName.Replace('\\', '/');
            lock (loaded)
            {
                if (loaded.TryGetValue(key, out object existing))
                {
                    if (existing is T same)
                        return same;
                    throw new ContentLoadException("Asset " + assetName + " was loaded as " + existing.GetType().Name
                        + ", not " + typeof(T).Name + ".");
                }
                T asset = (T)ReadAsset(typeof(T), key);
                loaded[key] = asset;
                return asset;
            }
        }

        public virtual void Unload()
        {
            lock (loaded)
            {
                foreach (object asset in loaded.Values)
                    (asset as IDisposable)?.Dispose();
                loaded.Clear();
            }
        }

        public void Dispose()
        {
            Unload();
            GC.SuppressFinalize(this);
        }

        // The file <root>/<name>.xml, a relative root being taken from the exe's folder.
        internal string FilePath(string assetName)
        {
            string root = RootDirectory ?? string.Empty;
            if (!Path.IsPathRooted(root))
                root = Path.Combine(AppContext.BaseDirectory, root);
            return Path.Combine(root, assetName.Replace('/', Path.DirectorySeparatorChar) + ".xml");
        }

        object ReadAsset(Type type, string assetName)
        {
            // No file is read for a texture or cube texture, so the asset need not exist, while
            // XNA loads its pixels from a compiled file and throws ContentLoadException when that
            // file is missing.
            if (type == typeof(Texture2D))
                return new Texture2D(GraphicsDevice, PlaceholderSize, PlaceholderSize) { Name = assetName };
            if (type == typeof(TextureCube))
                return new TextureCube(GraphicsDevice, PlaceholderSize, 1, TextureUsage.None, SurfaceFormat.Color)
                {
                    Name = assetName
                };
            if (type == typeof(Effect))
            {
                // An optional <root>/<name>.xml gives techniques and their pass counts:
                // <Effect><Technique Name="T" Passes="6"/></Effect>; otherwise a technique has one pass.
                Effect effect = new Effect(GraphicsDevice, assetName);
                // A missing effect file is not an error here, whereas XNA throws
                // ContentLoadException when the compiled effect cannot be found.
                if (File.Exists(FilePath(assetName)))
                {
                    foreach (XElement technique in XDocument.Load(FilePath(assetName)).Root.Elements("Technique"))
                        _ = effect.Techniques[(string)technique.Attribute("Name")].Passes[(int)technique.Attribute("Passes") - 1];
                }
                return effect;
            }

            string path = FilePath(assetName);
            if (!File.Exists(path))
                throw new ContentLoadException("File not found: " + path + " (asset " + assetName + ").");
            if (type == typeof(Model))
                return ModelReader.Read(this, path);

            object asset;
            try
            {
                using (FileStream stream = File.OpenRead(path))
                    asset = new XmlSerializer(type).Deserialize(stream);
            }
            catch (InvalidOperationException e)
            {
                throw new ContentLoadException("Cannot read " + path + " as " + type.FullName + ": "
                    + (e.InnerException?.Message ?? e.Message), e);
            }
            (asset as IContentLoaded)?.OnLoaded(this);
            return asset;
        }
    }
}
