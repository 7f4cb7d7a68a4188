/*
 * An NPC that runs one of three dialogs in turn, picking the next one from session flags named
 * cartographer_dialog_0 to 2. Talking starts a cutscene, walks the player beside the NPC and plays
 * the dialog; the first dialog also moves the camera through triggers. OnTalkEnd records the flag,
 * frees the player and advances the index.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.CrystalHelper.Entities;

[Celeste.Mod.Entities.CustomEntity("CrystalHelper/NPC_Cartographer")]
[Tracked]
public class NPC_Cartographer : NPC
{
    private int dialogId;
    private Coroutine talkRoutine;
    private Vector2 defaultCameraPos;

    public NPC_Cartographer(EntityData data, Vector2 offset)
        : base(data.Position + offset)
    {
        Add(Sprite = CrystalHelper.galvevoSpriteBank.Create("cartographer"));
        Sprite.Play("idle");
        Sprite.FlipX = true;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        // The talk prompt is added only while the last dialog flag is unset.
        if (!base.Session.GetFlag("cartographer_dialog_2"))
        {
            Add(Talker = new TalkComponent(new Rectangle(0, 8, 60, 8), Vector2.Zero, OnTalk));
        }

        // dialogId counts consecutive set flags: if flags 0 and 1 are set, the next dialog is 2.
        for (int i = 0; i < 3; i++)
        {
            if (!base.Session.GetFlag($"cartographer_dialog_{i}"))
                break;
            dialogId++;
        }
    }

    private void OnTalk(Player player)
    {
        Level.StartCutscene(OnTalkEnd);
        // The camera position is saved so that ZoomBack can return to it.
        defaultCameraPos = Level.Camera.Position;
        Add(talkRoutine = new Coroutine(Talk(player)));
    }

    private IEnumerator TurnAround()
    {
        yield return 0.2f;
        Sprite.FlipX = false;
    }

    private IEnumerator ZoomGondola()
    {
        yield return CutsceneEntity.CameraTo(new Vector2(61, -253), 2);
    }

    private IEnumerator ZoomCliffs()
    {
        yield return CutsceneEntity.CameraTo(new Vector2(455, -292), 2);
    }

    private IEnumerator ZoomBack()
    {
        yield return CutsceneEntity.CameraTo(defaultCameraPos, 2);
    }

    private IEnumerator Talk(Player player)
    {
        yield return PlayerApproachRightSide(player);
        if (dialogId == 0)
        {
            // The dialog's triggers invoke these four routines by index.
            yield return Textbox.Say("NTC2022_galvevo_cartographer_0",
                    TurnAround,
                    ZoomGondola,
                    ZoomCliffs,
                    ZoomBack
                    );
        }
        else
        {
            Sprite.FlipX = false;
            yield return Textbox.Say("NTC2022_galvevo_cartographer_" + dialogId);
        }

        Level.EndCutscene();
        OnTalkEnd(Level);
    }

    private void OnTalkEnd(Level level)
    {
        level.Session.SetFlag("cartographer_dialog_" + dialogId, true);
        level.ResetZoom();
        Player player = Scene.Tracker.GetEntity<Player>();
        if (player != null)
        {
            player.StateMachine.Locked = false;
            // State 0 returns the player to normal control.
            player.StateMachine.State = 0;
        }

        dialogId++;
        // After the third dialog, the prompt is removed.
        if (dialogId >= 3)
        {
            Remove(Talker);
        }

        talkRoutine.Cancel();
        talkRoutine.RemoveSelf();
        Sprite.Play("idle");
        Sprite.FlipX = false;
    }
}
