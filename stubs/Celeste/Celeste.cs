// Stand-in for the game host (the game, its audio and its content): only the members that the mod,
// the example and the tests call, with plain behaviour. It is not the real game.
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public class EntityData
{
    public Vector2 Position;
    public int Width, Height;
    public Dictionary<string, string> Values = new();

    public float Float(string key, float defaultValue = 0f) =>
        Values.TryGetValue(key, out string value) ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;

    public bool Bool(string key, bool defaultValue = false) =>
        Values.TryGetValue(key, out string value) ? bool.Parse(value) : defaultValue;

    public string Attr(string key, string defaultValue = "") => Values.GetValueOrDefault(key, defaultValue);
}

public class Session
{
    /// <summary>
    /// This is a list, so flags stay in the order they were set, and the tests index into it by
    /// that order. The game's Session keeps its flags in a HashSet.
    /// </summary>
    public readonly List<string> Flags = new();

    public bool GetFlag(string flag) => Flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true)
    {
        Flags.Remove(flag);
        if (setTo)
        {
            Flags.Add(flag);
        }
    }
}

public class Level : Scene
{
    public Rectangle Bounds = new(0, 0, 320, 180);
    public Camera Camera = new();
    public Session Session = new();
    public ParticleSystem ParticlesFG = new();
    private Action<Level> onCutsceneSkip;

    public void StartCutscene(Action<Level> onSkip) => onCutsceneSkip = onSkip;

    public void EndCutscene() => onCutsceneSkip = null;

    public void SkipCutscene()
    {
        onCutsceneSkip?.Invoke(this);
        EndCutscene();
    }

    public void ResetZoom() { }
}

public class Player : Entity
{
    public Vector2 Speed;
    public StateMachine StateMachine = new();
    public bool Dead;
    public int Dashes;
    private readonly HashSet<Trigger> triggersInside = new();

    public Player(Vector2 position)
    {
        Position = position;
        Collider = new Hitbox(8f, 11f, -4f, -11f);
        Add(StateMachine);
    }

    /// <summary>
    /// This moves the player by Speed alone. The game's Player also applies gravity, collides with
    /// solids and runs its state machine here.
    /// </summary>
    public override void Update()
    {
        base.Update();
        Position += Speed * Engine.DeltaTime;
        foreach (Trigger trigger in Scene.Tracker.GetEntities<Trigger>())
        {
            if (!CollideCheck(trigger))
            {
                triggersInside.Remove(trigger);
            }
            else if (triggersInside.Add(trigger))
            {
                trigger.OnEnter(this);
            }
        }
    }

    public void RefillDash() => Dashes = 1;

    public void Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true)
    {
        if (!SaveData.Instance.Assists.Invincible || evenIfInvincible)
        {
            Dead = true;
            RemoveSelf();
        }
    }
}

public class Trigger : Entity
{
    public Trigger(EntityData data, Vector2 offset)
    {
        Position = data.Position + offset;
        Collider = new Hitbox(data.Width, data.Height);
    }

    public virtual void OnEnter(Player player) { }
}

public class PlayerCollider(Action<Player> onCollide) : Component
{
    public override void Update()
    {
        Player player = Entity.Scene.Tracker.GetEntity<Player>();
        if (player != null && player.CollideCheck(Entity))
        {
            onCollide(player);
        }
    }
}

public class FallingBlock : Entity
{
    public bool Triggered;

    public FallingBlock(EntityData data, Vector2 offset)
    {
        Position = data.Position + offset;
        Collider = new Hitbox(data.Width, data.Height);
    }

    public override void Update()
    {
        base.Update();
        if (Triggered)
        {
            Y += 2f;
        }
    }
}

public class NPC : Entity
{
    public Sprite Sprite;
    public TalkComponent Talker;

    public NPC(Vector2 position) => Position = position;

    public Level Level => Scene as Level;
    public Session Session => Level.Session;

    // The player is put in the dummy state (11) and placed at the NPC's right side.
    public IEnumerator PlayerApproachRightSide(Player player)
    {
        player.StateMachine.State = 11;
        player.StateMachine.Locked = true;
        player.X = X + 16f;
        yield break;
    }
}

public class TalkComponent : Component
{
    public Rectangle Bounds;
    public Action<Player> OnTalk;

    public TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk) => (Bounds, OnTalk) = (bounds, onTalk);
}

public static class CutsceneEntity
{
    public static IEnumerator CameraTo(Vector2 target, float duration)
    {
        Camera camera = ((Level)Engine.Scene).Camera;
        Vector2 from = camera.Position;
        for (float time = Engine.DeltaTime; time < duration; time += Engine.DeltaTime)
        {
            camera.Position = Vector2.Lerp(from, target, time / duration);
            yield return null;
        }
        camera.Position = target;
    }
}

public static class Textbox
{
    // Dialog/English.txt: a line "NAME=" starts a dialogue, the lines after it are its text; the
    // events run at the end of the line that holds their {trigger N} marker.
    public static IEnumerator Say(string dialog, params Func<IEnumerator>[] events)
    {
        // Each line is printed and the dialogue moves on after one frame. The game's textbox waits
        // for the player to confirm instead.
        string[] file = File.ReadAllLines(Path.Combine(Engine.ContentDirectory, "Dialog", "English.txt"));
        int start = Array.IndexOf(file, dialog + "=");
        if (start < 0)
        {
            throw new KeyNotFoundException("No dialogue " + dialog);
        }
        foreach (string line in file.Skip(start + 1).TakeWhile(line => !line.EndsWith('=')).Where(line => line.Trim().Length > 0))
        {
            Console.WriteLine("say " + Regex.Replace(line, @"\{trigger \d+\}", ""));
            foreach (Match trigger in Regex.Matches(line, @"\{trigger (\d+)\}"))
            {
                yield return events[int.Parse(trigger.Groups[1].Value)]();
            }
            yield return null;
        }
    }
}

public class SoundSource : Component
{
    public Vector2 Position;

    public SoundSource Play(string path)
    {
        Audio.Play(path, Position);
        return this;
    }
}

public static class Audio
{
    /// <summary>
    /// This prints the event path and plays nothing. The game's Audio.Play starts an FMOD event.
    /// </summary>
    public static void Play(string path, Vector2 position) => Console.WriteLine("sound " + path);
}

public class TransitionListener : Component
{
    public Action<float> OnOut;
}

public static class ParticleTypes
{
    public static ParticleType Steam = new();
}

public class SaveData
{
    public static SaveData Instance = new();
    public Assists Assists = new();
}

public class Assists
{
    public bool Invincible;
}

public static class GFX
{
    public static Atlas Game = new("Graphics/Atlases/Gameplay");
}
