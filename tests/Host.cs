using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Module = Celeste.Mod.CrystalHelper.CrystalHelper;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrystalHelperTests;

// Does the game's part for a test: loads the mod, makes the Level that is Engine.Scene with a
// player in it, places entities from map data and steps frames.
public class Host
{
    public readonly Level Level = new();
    public readonly Player Player;

    public Host(float playerX = 160f)
    {
        SaveData.Instance.Assists.Invincible = false;
        Module module = new();
        module.Load();
        module.LoadContent(true);
        Engine.Scene = Level;
        Level.Add(Player = new Player(new Vector2(playerX, 160f)));
    }

    public T Place<T>(float x, float y, int width = 0, int height = 0, string values = "") where T : Entity
    {
        Dictionary<string, string> pairs = values.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToDictionary(pair => pair.Split('=')[0], pair => pair.Split('=')[1]);
        T entity = (T)Activator.CreateInstance(typeof(T), new EntityData { Position = new(x, y), Width = width, Height = height, Values = pairs }, Vector2.Zero);
        Level.Add(entity);
        return entity;
    }

    public void Step(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Level.Update();
            Level.Render();
        }
    }

    // Steps until done() holds, ten seconds of frames at most.
    public void StepUntil(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++)
        {
            Step(1);
        }
    }
}
