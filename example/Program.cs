// Does the game's part: loads the mod, places entities and steps frames as standard input says.
using System.Globalization;
using System.Reflection;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Module = Celeste.Mod.CrystalHelper.CrystalHelper;

// Invariant culture makes float.Parse of inputs such as 1.5 and the printed coordinates use a dot
// on any machine.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
// Load and then LoadContent run before any entity is built from input, in the same order Host uses
// for the tests.
Module module = new();
module.Load();
module.LoadContent(true);
Level level = new();
// The level must be Engine.Scene, because host helpers such as CameraTo reach the level only
// through it.
Engine.Scene = level;
// Maps each id in a CustomEntity attribute on the mod's types to that type, and ToDictionary
// throws if two types claim the same id. FallingBlock is a host class with no attribute, so its id
// is added by hand.
Dictionary<string, Type> ids = typeof(Module).Assembly.GetTypes()
    .SelectMany(type => (type.GetCustomAttribute<CustomEntityAttribute>()?.IDs ?? []).Select(id => (id, type)))
    .ToDictionary(pair => pair.id, pair => pair.type);
ids["fallingBlock"] = typeof(FallingBlock);
Player player = null;
int frames = 0;
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // The query is lazy, so each command below sees the entities that exist when it runs.
    IEnumerable<Component> components = level.Entities.SelectMany(entity => entity.Components);
    if (words.Length == 0 || words[0].StartsWith('#'))
    {
        continue;
    }
    else if (words[0] == "walk")
    {
        // The speed is written again before every frame, which replaces any speed set during the
        // previous frame. frames counts the stepped frames across all walk commands.
        for (int i = 0; i < int.Parse(words[2]); i++, frames++)
        {
            player?.Speed.X = float.Parse(words[1]);
            level.Update();
            // Render follows every Update because Draw.Lines holds only the last rendered frame,
            // and the report reads it.
            level.Render();
        }
    }
    else if (words[0] == "talk")
    {
        // Talk bounds are relative to their entity. Bounds (-10, -5, 20, 10) on an entity at (40,
        // 150) cover x 30 to 49, and the player's position point is tested against that. The first
        // match wins, and with no player nothing matches.
        TalkComponent talker = components.OfType<TalkComponent>().FirstOrDefault(talk => player != null
            && new Rectangle(talk.Bounds.Location + talk.Entity.Position.ToPoint(), talk.Bounds.Size).Contains(player.Position));
        if (talker == null)
        {
            Console.WriteLine("no talk prompt here");
        }
        talker?.OnTalk(player);
    }
    else if (words[0] == "skip")
    {
        level.SkipCutscene();
    }
    else if (words[0] == "flag")
    {
        level.Session.SetFlag(words[1]);
    }
    else if (words[0] == "invincible")
    {
        SaveData.Instance.Assists.Invincible = true;
    }
    else if (words[0] == "transition")
    {
        // ToList takes the listeners first, so a callback that adds or removes entities does not
        // break the enumeration. Each OnOut gets the parsed number.
        components.OfType<TransitionListener>().ToList().ForEach(listener => listener.OnOut?.Invoke(float.Parse(words[1])));
    }
    else if (words.Length >= 3 && (words[0] == "player" || ids.ContainsKey(words[0])))
    {
        // Each trailing word splits at its first '=', so width=16 gives width → 16. A word with no
        // '=' maps to itself, and a repeated key throws. A missing width or height becomes 0.
        EntityData data = new()
        {
            Position = new Vector2(float.Parse(words[1]), float.Parse(words[2])),
            Values = words.Skip(3).Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[^1]),
        };
        (data.Width, data.Height) = ((int)data.Float("width"), (int)data.Float("height"));
        // The player is built directly and kept for later commands. Other ids go through their
        // (EntityData, Vector2) constructor. continue skips the report line.
        level.Add(words[0] == "player" ? player = new Player(data.Position) : (Entity)Activator.CreateInstance(ids[words[0]], data, Vector2.Zero));
        continue;
    }
    else
    {
        Console.WriteLine("unknown: " + line);
        continue;
    }
    IEnumerable<string> others = level.Entities.Where(entity => entity != player).Select(entity => entity.GetType().Name + " " + Point(entity.Position));
    Console.WriteLine($"frame {frames} | player {(player == null ? "none" : player.Dead ? "dead" : Point(player.Position))}"
        + $" | camera {Point(level.Camera.Position)} | flags [{string.Join(", ", level.Session.Flags)}] | {string.Join(", ", others)}"
        + $" | lines {Draw.Lines.Count} alpha {Draw.Lines.Select(drawn => drawn.Color.A).DefaultIfEmpty().Max()} | particles {level.ParticlesFG.Emitted}");
}

// The 0.# format keeps one decimal at most: 358.5 prints as 358.5, 360 as 360 and 357.01 as 357.
static string Point(Vector2 point) => $"({point.X:0.#}, {point.Y:0.#})";
