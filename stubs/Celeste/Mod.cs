// Stand-in for the game host's mod loader and audio library: only what the mod uses. It is not the
// real loader.

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public virtual void LoadContent(bool firstLoad) { }

        public abstract void Load();

        public abstract void Unload();
    }
}

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute(params string[] ids) : Attribute
    {
        public readonly string[] IDs = ids;
    }
}

// The mod names these namespaces; a type of its own makes each exist in this assembly.
namespace Celeste.Mod.Helpers
{
    internal static class Namespace { }
}

namespace FMOD.Studio
{
    internal static class Namespace { }
}
