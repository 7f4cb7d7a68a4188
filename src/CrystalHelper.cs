/*
 * Registers the mod module and keeps a static reference to the instance built by the constructor.
 */
using Celeste.Mod.Helpers;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrystalHelper;

public class CrystalHelper : EverestModule
{
    public CrystalHelper()
    {
        Instance = this;
    }

    public static CrystalHelper Instance;
    public static SpriteBank galvevoSpriteBank;

    public override void LoadContent(bool firstLoad)
    {
        base.LoadContent(firstLoad);
        // Entities such as the cartographer create their sprites from this bank, so it must be
        // loaded before they are constructed.
        galvevoSpriteBank = new SpriteBank(GFX.Game, "Graphics/NTC2022xmls/galvevo/CustomSprites.xml");
    }

    public override void Load() { }

    public override void Unload() { }
}
