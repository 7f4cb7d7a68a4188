/*
 * xUnit tests drive the mod's Avalanche, AvalancheTrigger and NPC_Cartographer through Host. Each
 * test builds a new Host, places entities from map values, steps frames, and then checks
 * positions, session flags, drawn lines, emitted particles and player state. Distances follow from
 * the fixed step of one sixtieth of a second, and line alphas come from what the last rendered
 * frame drew.
 */
using Celeste;
using Celeste.Mod.CrystalHelper.Entities;
using Celeste.Mod.CrystalHelper.Triggers;
using Microsoft.Xna.Framework;
using Monocle;

namespace CrystalHelperTests;

public class ModLoadTests
{
    [Fact]
    public void LoadedModGivesTheCartographerItsIdleSprite()
    {
        // The host SpriteBank throws when a sprite or its first frame file is missing, so this
        // test also fails if the loaded content lacks the cartographer.
        Assert.Equal("idle", new Host().Place<NPC_Cartographer>(40, 150).Sprite.CurrentAnimationID);
    }
}

public class AvalancheTests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WaitsForThePlayerThenAdvancesSetsOffBlocksKillsAndFades(bool left)
    {
        Host host = new();
        host.Level.Camera.Position = new Vector2(0, 20);
        FallingBlock block = host.Place<FallingBlock>(left ? 40 : 264, 40, 16, 16);
        Avalanche wall = host.Place<Avalanche>(0, 0, values: $"speed=10 left={left}");
        host.Step(10);
        // With the player still, ten frames leave the wall at its start: -440 for the left side
        // and 360 for the right.
        Assert.Equal(left ? -440 : 360, wall.X);
        Assert.Equal(left, Draw.Lines.Count == 0); // only the right side starts in view
        Assert.Equal(0, host.Level.ParticlesFG.Emitted);

        // Any nonzero speed counts as moving. One frame later the wall is 3 px nearer the player,
        // and its Y matches the camera top of 20.
        host.Player.Speed.X = 0.01f;
        host.Step(1);
        Assert.Equal(left ? -437 : 357, wall.X, 0.01);
        Assert.Equal(20, wall.Y);
        // Within 100 more frames the wall reaches both the block and the player. The player dies
        // because Host clears the invincibility assist.
        host.Step(100);
        Assert.True(block.Triggered);
        Assert.True(host.Player.Dead);

        // Firing the transition listener's OnOut with 1 fades the wall out, so after one more
        // rendered frame the brightest line has alpha 0.
        wall.Components.OfType<TransitionListener>().Single().OnOut(1f);
        host.Step(1);
        Assert.Equal(0, Draw.Lines.Max(line => line.Color.A));
    }

    [Fact]
    public void InvincibleAssistKnocksThePlayerBackAndPushesTheWallBack()
    {
        Host host = new();
        // This is set after the Host constructor, which clears the assist. The hit shows as the
        // player's speed becoming 200, and 25 frames later the player is alive, has one dash, and
        // the wall is 40 to 48 px behind the point where it hit.
        SaveData.Instance.Assists.Invincible = true;
        Avalanche wall = host.Place<Avalanche>(0, 0, values: "speed=10 left=true");
        host.Player.Speed.X = 0.01f;
        host.StepUntil(() => host.Player.Speed.X == 200f);
        float hitAt = wall.X;
        host.Step(25);
        Assert.False(host.Player.Dead);
        Assert.Equal(1, host.Player.Dashes);
        Assert.InRange(wall.X, hitAt - 48, hitAt - 40);
    }
}

public class AvalancheTriggerTests
{
    [Theory]
    [InlineData("gone", 0)]
    [InlineData("", 1)]
    public void SpawnsOneAvalancheThatItsDeleteFlagFadesOut(string deleteFlag, int remaining)
    {
        // The player starts at x 100 and moves 1 px per frame at speed 60. Its hitbox spans x-4 to
        // x+4, so it enters the trigger's 110 to 130 span at about x 107, the seventh frame.
        Host host = new(100f);
        host.Place<AvalancheTrigger>(110, 120, 20, 60, $"speed=5 left=false deleteFlag={deleteFlag}");
        IEnumerable<Avalanche> walls = host.Level.Entities.OfType<Avalanche>();
        host.Player.Speed.X = 60f;
        host.StepUntil(walls.Any);
        // speed=5 moves the wall 1.5 px in one frame, where speed=10 moved it 3 px.
        Assert.Equal(360, Assert.Single(walls).X);
        host.Step(1);
        Assert.Equal(358.5f, walls.Single().X, 0.01);

        // Running 100 px left and back at 10 px per frame leaves and re-enters the trigger, yet
        // only one wall exists afterwards.
        host.Player.Speed.X = -600f;
        host.Step(10);
        host.Player.Speed.X = 600f;
        host.Step(10);
        Assert.Single(walls);

        // The wall with deleteFlag gone is still there 50 frames after the flag is set and is gone
        // within 15 more. The other wall stays.
        host.Level.Session.SetFlag(deleteFlag);
        host.Step(50);
        Assert.Single(walls);
        host.Step(15);
        Assert.Equal(remaining, walls.Count());
    }
}

public class CartographerTests
{
    [Fact]
    public void ThreeTalksShowTheDialoguesInOrderAndPanTheCameraInTheFirst()
    {
        Host host = new(60f);
        host.Level.Camera.Position = new Vector2(10, 20);
        NPC_Cartographer cartographer = host.Place<NPC_Cartographer>(40, 150);
        List<Vector2> camera = new();
        // Each talk must set the next flag, cartographer_dialog_0, then 1, then 2. The camera is
        // sampled on every frame of every talk.
        for (int talk = 0; talk < 3; talk++)
        {
            cartographer.Talker.OnTalk(host.Player);
            host.StepUntil(() =>
            {
                camera.Add(host.Level.Camera.Position);
                return host.Level.Session.Flags.Count > talk;
            });
            Assert.Equal("cartographer_dialog_" + talk, host.Level.Session.Flags[talk]);
        }
        // The camera passes (61, -253) before (455, -292) and ends back at (10, 20). After the
        // third talk the talker is detached, and a new cartographer with all three flags set gets
        // none.
        Assert.InRange(camera.IndexOf(new Vector2(61, -253)), 0, camera.IndexOf(new Vector2(455, -292)) - 1);
        Assert.Equal(new Vector2(10, 20), host.Level.Camera.Position);
        Assert.Null(cartographer.Talker.Entity);
        Assert.Null(host.Place<NPC_Cartographer>(40, 150).Talker);
    }

    [Fact]
    public void SkippingMidDialogueStillSetsItsFlagAndFreesThePlayer()
    {
        Host host = new(60f);
        host.Place<NPC_Cartographer>(40, 150).Talker.OnTalk(host.Player);
        // Thirty frames in, the dialogue is still running with the player locked. Skipping must
        // still set the first flag, reset the state to 0, unlock the player and leave the camera
        // where it stopped.
        host.Step(30);
        Assert.True(host.Player.StateMachine.Locked);

        host.Level.SkipCutscene();
        Vector2 camera = host.Level.Camera.Position;
        host.Step(200);
        Assert.Equal(["cartographer_dialog_0"], host.Level.Session.Flags);
        Assert.Equal(0, host.Player.StateMachine.State);
        Assert.False(host.Player.StateMachine.Locked);
        Assert.Equal(camera, host.Level.Camera.Position);
    }
}
