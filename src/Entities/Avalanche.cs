/*
 * A wall of snow that waits until the player first moves, then sweeps horizontally across the room
 * from one side while following the camera vertically. It kills the player on contact and triggers
 * any FallingBlock it overlaps. Render draws it as eight stacked bands whose soft leading edges
 * are staggered, using DrawFade for each pixel column. The shared fade value dims everything
 * drawn: a room transition lowers it, and so does a coroutine that starts once the delete flag is
 * set and then removes the entity.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;
using FMOD.Studio;

namespace Celeste.Mod.CrystalHelper.Entities;

[Celeste.Mod.Entities.CustomEntity("CrystalHelper/Avalanche")]
[Tracked(false)]
public class Avalanche : Entity
{
    private bool left;
    private bool moving;
    private float speed;
    /// <summary>
    /// Cooldown in seconds between invincibility push-backs; it only counts down while the
    /// avalanche is moving.
    /// </summary>
    private float delay;
    /// <summary>
    /// Opacity multiplier, starting at 1, applied to every drawn column.
    /// </summary>
    private float fade;
    private Level level;
    private Color color;
    private SoundSource sfx1;
    private SoundSource sfx2;
    private TransitionListener transitionListener;
    private string flag;
    private bool deleting;

    public ParticleType P_Avalanche1;
    public ParticleType P_Avalanche2;

    public Avalanche(EntityData data, Vector2 offset)
        : this(data.Float("speed", 0f), data.Bool("left"), "")
    { }

    public Avalanche(float speed, bool left, string flag)
    {
        P_Avalanche1 = new ParticleType(ParticleTypes.Steam)
        {
            Color = Calc.HexToColor("a9b7cb"),
            LifeMin = 4f,
            LifeMax = 6f,
            SpeedMin = 10f,
            SpeedMax = 30f,
            Direction = MathHelper.PiOver4,
            DirectionRange = -MathHelper.Pi
        };
        P_Avalanche2 = new ParticleType(ParticleTypes.Steam)
        {
            Color = Calc.HexToColor("848191"),
            LifeMin = 4f,
            LifeMax = 6f,
            SpeedMin = 20f,
            SpeedMax = 50f,
            Direction = MathHelper.PiOver4,
            DirectionRange = -MathHelper.Pi
        };
        base.Depth = -1000000;
        // The eight 23 px render bands cover 184 px of this 190 px height.
        base.Collider = new Hitbox(380f, 190f);
        this.left = left;
        this.speed = speed;
        this.flag = flag;
        fade = 1f;
        base.Add(new PlayerCollider(OnPlayer));
        color = Calc.HexToColor("bac8de");
        // The particle angles are negated for an avalanche that enters from the right.
        if (!left)
        {
            P_Avalanche1.Direction *= -1f;
            P_Avalanche1.DirectionRange *= -1f;
            P_Avalanche2.Direction *= -1f;
            P_Avalanche2.DirectionRange *= -1f;
        }
        base.Add(sfx1 = new SoundSource());
        base.Add(sfx2 = new SoundSource());
        base.Add(transitionListener = new TransitionListener());
        transitionListener.OnOut += FadeOutOnTransition;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        level = SceneAs<Level>();
        // It starts outside the room. From the left, X = Bounds.Left - 440 puts its right edge 60
        // px left of the room; from the right, its left edge sits 40 px past the room.
        if (left)
        {
            base.X = level.Bounds.Left - 440;
        }
        else
        {
            base.X = level.Bounds.Right + 40;
        }
    }

    public void DrawFade(float from, float to, Color colorFrom, Color colorTo, float top, float bottom)
    {
        // One vertical line per pixel column. For example, from 0 to 40, the column at 10 has
        // progress 0.25, which is eased and then lerped between the two colors.
        for (float pos = from; pos < to; pos++)
        {
            float progress = (pos - from) / (to - from);
            Color color = Color.Lerp(colorFrom, colorTo, left ? Ease.SineIn(progress) : Ease.SineOut(progress)) * fade;
            Draw.Line(pos, top, pos, bottom, color);
        }
    }

    bool InView()
    {
        Camera camera = level.Camera;
        if (left)
        {
            // The 40 px margin keeps the soft edge, which extends past the hitbox, drawing while
            // partly on screen; the view is taken as 320 px wide.
            return base.Right + 40f >= camera.X;
        }
        return base.Left - 40f <= camera.X + 320f;
    }

    public override void Render()
    {
        if (InView())
        {
            if (!left)
            {
                for (int i = 0; i < 8; i++)
                {
                    float top = level.Camera.Top + i * 23;
                    float bottom = level.Camera.Top + (i + 1) * 23;
                    // Each band shifts its edge 2 px further back. Band 3 fades from Left - 14 to
                    // Left + 26 and is solid from there to Right.
                    float fadeStart = base.Left - 8f - i * 2;
                    float solidStart = base.Left + 32f - i * 2;
                    DrawFade(solidStart, base.Right, color, color, top, bottom);
                    DrawFade(fadeStart, solidStart, color * 0f, color, top, bottom);
                }
            }
            else
            {
                for (int j = 0; j < 8; j++)
                {
                    float top = level.Camera.Top + j * 23;
                    float bottom = level.Camera.Top + (j + 1) * 23;
                    float fadeEnd = base.Right + 8f + j * 2;
                    float solidEnd = base.Right - 32f + j * 2;
                    DrawFade(base.Left, solidEnd, color, color, top, bottom);
                    DrawFade(solidEnd, fadeEnd, color, color * 0f, top, bottom);
                }
            }
        }
        base.Render();
    }

    IEnumerator deleteAvalanche()
    {
        // Starting at 1, fade reaches zero after about one second of frames, and only then is the
        // entity removed.
        while (fade > 0f)
        {
            fade -= Engine.DeltaTime;
            yield return null;
        }
        RemoveSelf();
    }

    public override void Update()
    {
        base.Update();
        // An empty flag disables deletion; the deleting guard keeps a second coroutine from
        // starting.
        if (!deleting && flag.Length > 0 && level.Session.GetFlag(flag))
        {
            deleting = true;
            Add(new Coroutine(deleteAvalanche()));
        }
        foreach (FallingBlock block in base.Scene.Tracker.GetEntities<FallingBlock>())
        {
            if (CollideCheck(block))
            {
                block.Triggered = true;
            }
        }
        if (!moving)
        {
            Player player = base.Scene.Tracker.GetEntity<Player>();
            // Movement and the rumble loops begin on the first frame the player has any velocity;
            // the sounds are positioned only once, at the start position.
            if (player != null && player.Speed != Vector2.Zero)
            {
                moving = true;
                sfx1.Play("event:/game/06_reflection/badeline_pull_rumble_loop");
                sfx1.Position = Position;
                sfx2.Play("event:/game/00_prologue/bridge_rumble_loop");
                sfx2.Position = Position;
            }
        }
        if (moving)
        {
            delay -= Engine.DeltaTime;
            // Y snaps to the camera top every frame. X moves 0.3 × speed per update, so a speed of
            // 10 moves 3 px each frame.
            base.Y = level.Camera.Top;
            base.X += 0.3f * speed * (left ? 1 : -1);
            if (InView())
            {
                for (int i = 0; i < 3; i++)
                {
                    float y = Calc.Random.NextFloat(base.Height);
                    float spread = Calc.Random.NextFloat(32f);
                    // Particles start up to 24 pixels ahead of or 8 pixels inside the leading
                    // edge, at a random height within the box.
                    level.ParticlesFG.Emit(P_Avalanche1, 2, (left ? base.TopRight : base.TopLeft) + new Vector2((left ? 1 : -1) * (24f - spread), y), new Vector2(0f, 64 * (left ? -1 : 1)));
                }
                for (int j = 0; j < 3; j++)
                {
                    float y2 = Calc.Random.NextFloat(base.Height);
                    float spread2 = Calc.Random.NextFloat(32f);
                    level.ParticlesFG.Emit(P_Avalanche2, 2, (left ? base.TopRight : base.TopLeft) + new Vector2((left ? 1 : -1) * (24f - spread2), y2), new Vector2(0f, 64 * (left ? -1 : 1)));
                }
            }
        }
    }

    private void FadeOutOnTransition(float transition)
    {
        // Halfway through a transition, fade is 0.5.
        fade = 1f - transition;
    }

    private void OnObject(Entity entity)
    {
        if (entity is FallingBlock block)
        {
            block.Triggered = true;
        }
    }

    private void OnPlayer(Player player)
    {
        // With the invincibility assist on, the avalanche recoils 48 px over 0.4 s, the player is
        // flung away at 200 px/s with a dash refilled, and delay blocks a repeat for 0.5 s.
        if (SaveData.Instance.Assists.Invincible)
        {
            if (delay <= 0f)
            {
                float from = base.X;
                float to = base.X + 48 * (left ? -1 : 1);
                player.Speed.X = -200f * (left ? -1 : 1);
                player.RefillDash();
                Tween.Set(this, Tween.TweenMode.Oneshot, 0.4f, Ease.CubeOut, t => base.X = MathHelper.Lerp(from, to, t.Eased));
                delay = 0.5f;
                Audio.Play("event:/game/general/assist_screenbottom", player.Position);
            }
        }
        // The death direction points the same way the avalanche travels.
        player.Die(Vector2.UnitX * (left ? 1 : -1), evenIfInvincible: false, registerDeathInStats: true);
    }
}
