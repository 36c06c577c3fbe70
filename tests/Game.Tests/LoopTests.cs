using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static GameStart;

// On the player loop: action areas and taps in the everest scene, and the level flow through the
// loading scene and back.
public class LoopTests
{
    // Counts the door clip's animation event, sent by the door's Animator.
    class DoorLog : MonoBehaviour
    {
        /// <summary>
        /// Starts at 0 and rises by one each time the door clip reaches its event, so the asserts
        /// count completed openings.
        /// </summary>
        public int opened;

        void DoorOpened()
        {
            opened++;
        }
    }

    // A trigger box in front of the player whose receiver opens the door.
    static ActionAreaTrigger Area(string name, Vector3 center, Vector3 size, bool triggerOnEnter, Animator door)
    {
        // The collider is a trigger, so the rig moves into the box rather than being stopped by
        // it. The trigger name matches the door clip's name, Open.
        GameObject area = new GameObject(name);
        area.transform.position = center;
        BoxCollider box = area.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        ActionAreaTrigger trigger = area.AddComponent<ActionAreaTrigger>();
        trigger.triggerOnEnter = triggerOnEnter;
        AnimationTrigger opener = area.AddComponent<AnimationTrigger>();
        opener.animatorToTrigger = door;
        opener.animTriggerName = "Open";
        return trigger;
    }

    static void WalkUntil(System.Func<bool> reached)
    {
        // Holds the up arrow for at most 300 frames and stops early once reached is true. The key
        // is released before the assert, so a failed walk leaves no key held.
        Input.Press(KeyCode.UpArrow);
        for (int i = 0; i < 300 && !reached(); i++) Engine.Step();
        Input.Release(KeyCode.UpArrow);
        Assert.True(reached());
    }

    [Fact]
    public void AreasFireTheirReceiversOnEnterOnActionAndOnATap()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        GameObject doorObject = new GameObject("Door");
        Animator door = doorObject.AddComponent<Animator>();
        AnimationClip open = new AnimationClip("Open", 0.5f);
        open.AddEvent(new AnimationEvent("DoorOpened", 0.25f));
        door.clips.Add(open);
        DoorLog log = doorObject.AddComponent<DoorLog>();
        // The enter area spans z 3.5 to 4.5, and the action area spans z 8 to 20 and x −3 to 3.
        // The two never overlap, and the sign at x 3, z 14 sits on the action area's edge.
        ActionAreaTrigger onEnter = Area("Enter Area", new Vector3(0, 1, 4), new Vector3(6, 2, 1), true, door);
        ActionAreaTrigger onAction = Area("Action Area", new Vector3(0, 1, 14), new Vector3(6, 2, 12), false, door);
        GameObject sign = GameObject.CreatePrimitive(PrimitiveType.Cube);
        sign.layer = LayerMask.NameToLayer("Tapable");
        sign.transform.position = new Vector3(3, 1, 14);
        sign.AddComponent<TappableDelegate>().tappable = onAction;

        WalkUntil(() => onEnter.playerInArea);
        // The clip lasts 0.5 s and its event fires at 0.25 s, so half a second allows exactly one
        // opening.
        Engine.RunFor(0.5f);
        Assert.Equal(1, log.opened);

        WalkUntil(() => onAction.playerInArea);
        // With triggerOnEnter false, a second spent inside the action area must not open the door
        // again; the area only takes input and waits.
        Engine.RunFor(1f);
        Assert.True(onAction.playerInArea && onAction.handlingInput && !onEnter.playerInArea);
        Assert.Equal(1, log.opened);
        float height = rig.characterTransform.position.y;
        // A single frame of Space works as the action button. The height check, to two decimal
        // places, shows that the press does not lift the character.
        Input.Press(KeyCode.Space);
        Engine.Step();
        Input.Release(KeyCode.Space);
        Engine.RunFor(0.5f);
        Assert.Equal(2, log.opened);
        Assert.Equal(height, rig.characterTransform.position.y, 2);

        Vector2 onSign = Camera.main.WorldToScreenPoint(sign.transform.position);
        EventSystem.PointerDown(rig.lookAroundDragHandler.gameObject, 0, onSign);
        Engine.Step();
        EventSystem.PointerUp(0, onSign);
        Engine.RunFor(0.5f);
        Assert.Equal(3, log.opened);

        // An area switched off ignores taps as it ignores the action button.
        onAction.TriggerActive = false;
        EventSystem.PointerDown(rig.lookAroundDragHandler.gameObject, 0, onSign);
        Engine.Step();
        EventSystem.PointerUp(0, onSign);
        Engine.RunFor(0.5f);
        Assert.Equal(3, log.opened);
    }

    [Fact]
    public void ALevelRequestFadesOutGoesThroughLoadingAndBackRestoresTheLevel()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        Engine.RegisterScene("cave", delegate
        {
            new GameObject("Global Interfaces").AddComponent<GlobalInterfaces>();
            Scenes.UiObject<Blackout>("Blackout", new GameObject("Canvas", typeof(Canvas)).transform, new Vector2(640, 360), new Vector2(1280, 720));
        });
        // Walks past z 3, then settles for a second, so the stored target position is a resting
        // one.
        WalkUntil(() => rig.targetTransform.position.z > 3f);
        Engine.RunFor(1f);
        Vector3 stored = rig.targetTransform.position;
        List<string> loaded = new List<string>();
        List<LevelState> applied = new List<LevelState>();
        // Both listeners are added after the everest level is running, so they see only what
        // happens from here on.
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        CustomEvents.ApplyLevelState += state => applied.Add(state);
        Image blackout = Object.FindObjectOfType<Blackout>().GetComponent<Image>();

        CustomEvents.FireLevelLoadRequest("cave", true);
        Engine.RunFor(0.5f);
        Assert.Equal(GameState.EverestLevel, SceneManager.GetActiveScene().name);
        // Half a second after the request, the level is still active and the blackout is mid-fade:
        // enabled, with alpha strictly between 0.2 and 1.
        Assert.True(blackout.enabled && blackout.color.a > 0.2f && blackout.color.a < 1f, "fading " + blackout.color);
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != "cave"; i++) Engine.Step();
        Assert.Equal(new[] { GameState.LoadingLevel, "cave" }, loaded);
        Assert.Equal(new[] { "cave", Scenes.Boot }, GameState.Instance.levelStack.ToArray());
        // The everest state saved on leaving holds the target position stored before the request.
        Assert.True(Vector3.Distance(stored, GameState.Instance.levelStates[GameState.EverestLevel].targetPosition) < 0.01f);
        Engine.RunFor(1.5f);
        // Looked up again because the cave scene composes its own Blackout; after 1.5 s its image
        // must be disabled.
        Assert.False(Object.FindObjectOfType<Blackout>().GetComponent<Image>().enabled);

        CustomEvents.FireLevelLoadRequest("", false);
        for (int i = 0; i < 600 && SceneManager.GetActiveScene().name != GameState.EverestLevel; i++) Engine.Step();
        Assert.Equal(GameState.EverestLevel, SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { Scenes.Boot }, GameState.Instance.levelStack.ToArray());
        Assert.True(Vector3.Distance(stored, Assert.Single(applied).targetPosition) < 0.01f);
        Engine.RunFor(0.5f);
        // Instance is read again because the everest scene was loaded anew; its rig must end
        // within 0.1 of the stored position.
        Assert.True(Vector3.Distance(stored, PhysicalCharacterCameraRigController.Instance.targetTransform.position) < 0.1f);
    }
}
