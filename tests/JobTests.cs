using Celeste;
using Celeste.Mod.CrystalHelper.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace CrystalHelperTests;

public class ModLoadTests
{
    [Fact]
    public void LoadedModGivesTheCartographerItsIdleSprite()
    {
        Assert.Equal("idle", new Host().Place<NPC_Cartographer>(40, 150).Sprite.CurrentAnimationID);
    }
}
