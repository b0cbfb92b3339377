// Stand-in hook (no XNA counterpart): a data asset read from XML finishes loading itself (e.g. loads its textures).
namespace Microsoft.Xna.Framework.Content
{
    public interface IContentLoaded
    {
        void OnLoaded(ContentManager content);
    }
}
