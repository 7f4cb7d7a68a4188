// Stand-in for the game host's engine (Monocle) and renderer: only the members that the mod, the
// example and the tests call, with plain behaviour. It is not the real engine.
using System.Collections;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public class TrackedAttribute(bool inherited = false) : Attribute;

public record Hitbox(float Width, float Height, float X = 0f, float Y = 0f);

public class Entity
{
    public Vector2 Position;
    public int Depth;
    public Hitbox Collider;
    public Scene Scene;
    public readonly List<Component> Components = new();

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
    public float Left => X + Collider.X;
    public float Right => Left + Collider.Width;
    public float Top => Y + Collider.Y;
    public float Bottom => Top + Collider.Height;
    public float Height => Collider.Height;
    public Vector2 TopLeft => new(Left, Top);
    public Vector2 TopRight => new(Right, Top);

    public void Add(Component component)
    {
        Components.Add(component);
        component.Entity = this;
    }

    public void Remove(Component component)
    {
        Components.Remove(component);
        component.Entity = null;
    }

    public virtual void Added(Scene scene) => Scene = scene;

    public virtual void Update()
    {
        foreach (Component component in Components.ToArray().Where(component => component.Entity == this && component.Active))
        {
            component.Update();
        }
    }

    public virtual void Render() { }

    public void RemoveSelf() => Scene?.Remove(this);

    public T SceneAs<T>() where T : Scene => Scene as T;

    public bool CollideCheck(Entity other) =>
        Left < other.Right && other.Left < Right && Top < other.Bottom && other.Top < Bottom;
}

public class Component
{
    public Entity Entity;
    public bool Active = true;

    public virtual void Update() { }

    public void RemoveSelf() => Entity?.Remove(this);
}

public class Scene
{
    public readonly List<Entity> Entities = new();
    public readonly Tracker Tracker;

    public Scene() => Tracker = new Tracker(this);

    public void Add(Entity entity)
    {
        Entities.Add(entity);
        entity.Added(this);
    }

    // The entity keeps its Scene, so code that runs on after removing it in the same frame works.
    public void Remove(Entity entity) => Entities.Remove(entity);

    public virtual void Update()
    {
        foreach (Entity entity in Entities.ToArray().Where(Entities.Contains))
        {
            entity.Update();
        }
    }

    public virtual void Render()
    {
        Draw.Lines.Clear();
        Entities.ForEach(entity => entity.Render());
    }
}

public class Tracker(Scene scene)
{
    /// <summary>
    /// This scans every entity by type, so any type or subclass is found whether or not it is
    /// marked Tracked. Monocle's Tracker serves only tracked types.
    /// </summary>
    public T GetEntity<T>() where T : Entity => scene.Entities.OfType<T>().FirstOrDefault();

    public List<Entity> GetEntities<T>() where T : Entity => scene.Entities.OfType<T>().Cast<Entity>().ToList();
}

public class Coroutine(IEnumerator routine) : Component
{
    private readonly IEnumerator<object> steps = Steps(routine).GetEnumerator();
    private float wait;

    // A yielded IEnumerator runs nested, to its end, before the routine goes on.
    private static IEnumerable<object> Steps(IEnumerator routine)
    {
        while (routine.MoveNext())
        {
            foreach (object step in routine.Current is IEnumerator nested ? Steps(nested) : [routine.Current])
            {
                yield return step;
            }
        }
    }

    /// <summary>
    /// When the routine ends, Active turns false but the component stays on its entity. Monocle's
    /// Coroutine removes itself on completion by default.
    /// </summary>
    public override void Update()
    {
        wait -= Engine.DeltaTime;
        if (wait <= 0f)
        {
            Active = steps.MoveNext() && Active;
            wait = steps.Current as float? ?? 0f;
        }
    }

    public void Cancel() => Active = false;
}

public class Tween(float duration, Ease.Easer easer, Action<Tween> onUpdate) : Component
{
    public enum TweenMode { Oneshot }

    public float Eased;
    private float time;

    public static Tween Set(Entity entity, TweenMode mode, float duration, Ease.Easer easer, Action<Tween> onUpdate)
    {
        Tween tween = new(duration, easer, onUpdate);
        entity.Add(tween);
        return tween;
    }

    public override void Update()
    {
        time = Math.Min(time + Engine.DeltaTime, duration);
        Eased = easer(time / duration);
        onUpdate(this);
        if (time >= duration)
        {
            RemoveSelf();
        }
    }
}

public static class Ease
{
    public delegate float Easer(float t);

    public static readonly Easer SineIn = t => 1f - MathF.Cos(t * MathF.PI / 2f);
    public static readonly Easer SineOut = t => MathF.Sin(t * MathF.PI / 2f);
    public static readonly Easer CubeOut = t => 1f - MathF.Pow(1f - t, 3f);
}

public static class Calc
{
    public static Random Random = new();

    /// <summary>
    /// This expects exactly six hex digits with no leading '#'. Monocle's HexToColor skips a
    /// leading '#'.
    /// </summary>
    public static Color HexToColor(string hex) =>
        new(Convert.ToInt32(hex[..2], 16), Convert.ToInt32(hex[2..4], 16), Convert.ToInt32(hex[4..], 16));

    public static float NextFloat(this Random random, float max) => random.NextSingle() * max;
}

public static class Engine
{
    /// <summary>
    /// This is a fixed step of one sixtieth of a second. Monocle sets it each frame from the
    /// elapsed time.
    /// </summary>
    public static float DeltaTime = 1f / 60f;
    public static Scene Scene;
    public static string ContentDirectory = AppContext.BaseDirectory;
}

// The renderer: it keeps the lines of the last rendered frame, so the host can report them.
public static class Draw
{
    public static readonly List<(Vector2 From, Vector2 To, Color Color)> Lines = new();

    public static void Line(float x1, float y1, float x2, float y2, Color color) =>
        Lines.Add((new Vector2(x1, y1), new Vector2(x2, y2), color));
}

public class Camera
{
    public Vector2 Position;

    public float X { get => Position.X; set => Position.X = value; }
    public float Top => Position.Y;
}

public class StateMachine : Component
{
    public bool Locked;
    public int State;
}

public class ParticleType
{
    public Color Color;
    public float LifeMin, LifeMax, SpeedMin, SpeedMax, Direction, DirectionRange;

    public ParticleType() { }

    public ParticleType(ParticleType copy)
    {
        (Color, LifeMin, LifeMax, SpeedMin, SpeedMax, Direction, DirectionRange) =
            (copy.Color, copy.LifeMin, copy.LifeMax, copy.SpeedMin, copy.SpeedMax, copy.Direction, copy.DirectionRange);
    }
}

public class ParticleSystem
{
    public int Emitted;

    /// <summary>
    /// This only counts the particles, which the example reports. Monocle's ParticleSystem spawns
    /// and draws them.
    /// </summary>
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange) => Emitted += amount;
}

public class Atlas(string directory)
{
    public readonly string Directory = directory;
}

public class SpriteBank
{
    private readonly Atlas atlas;
    private readonly XElement sprites;

    public SpriteBank(Atlas atlas, string xmlPath)
    {
        this.atlas = atlas;
        sprites = XElement.Load(Path.Combine(Engine.ContentDirectory, xmlPath));
    }

    public Sprite Create(string id)
    {
        XElement xml = sprites.Element(id) ?? throw new KeyNotFoundException("No sprite " + id);
        Sprite sprite = new();
        foreach (XElement animation in xml.Elements())
        {
            string frame = Path.Combine(Engine.ContentDirectory, atlas.Directory, (string)xml.Attribute("path") + (string)animation.Attribute("path") + "00.png");
            if (!File.Exists(frame))
            {
                throw new FileNotFoundException("No frames for " + id, frame);
            }
            sprite.Animations.Add((string)animation.Attribute("id"));
        }
        return sprite;
    }
}

public class Sprite : Component
{
    public readonly HashSet<string> Animations = new();
    public string CurrentAnimationID;
    public bool FlipX;

    public void Play(string id) =>
        CurrentAnimationID = Animations.Contains(id) ? id : throw new ArgumentException("No animation " + id);
}
