/*
 * A trigger that spawns one Avalanche, using the speed, direction and delete flag set in the map
 * data.
 */
using Celeste.Mod.CrystalHelper.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.CrystalHelper.Triggers;

[Celeste.Mod.Entities.CustomEntity("CrystalHelper/AvalancheTrigger")]
public class AvalancheTrigger : Trigger
{
    private float speed;
    private bool left;
    private string flag;
    private bool entered = false;

    public AvalancheTrigger(EntityData data, Vector2 offset)
        : base(data, offset)
    {
        speed = data.Float("speed", 0f);
        left = data.Bool("left");
        flag = data.Attr("deleteFlag", "");
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        // The entered flag limits spawning to the first entry of this trigger instance.
        if (!entered)
        {
            base.SceneAs<Level>().Add(new Avalanche(speed, left, flag));
            entered = true;
        }
    }
}
