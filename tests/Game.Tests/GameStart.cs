using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Starts the game as the Player does: the boot scene, then frames until the everest level has started; and the
// tests' shared rig start and input steps.
public static class GameStart
{
    public static PhysicalCharacterCameraRigController StartEverest()
    {
        Scenes.FreshPlayer();
        return BootIntoEverest();
    }

    // Starts the game from the boot scene into an everest level holding the ground (at a height above the world
    // origin), the rig and the job's pieces.
    public static PhysicalCharacterCameraRigController StartEverest(System.Action pieces, float height = 0)
    {
        Scenes.FreshPlayer();
        Engine.RegisterScene(GameState.EverestLevel, delegate
        {
            new GameObject("Sun").AddComponent<Light>();
            Scenes.Ground("Ground", new Vector3(0, height - 0.5f, 0), new Vector3(100, 1, 100));
            Scenes.ComposeRig(Vector3.up * height);
            pieces();
        });
        return BootIntoEverest();
    }

    // For a fresh player whose scenes are registered.
    public static PhysicalCharacterCameraRigController BootIntoEverest()
    {
        Engine.ThrowScriptExceptions = true;
        SceneManager.Load(Scenes.Boot);
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != GameState.EverestLevel; i++) Engine.Step();
        Assert.Equal(GameState.EverestLevel, SceneManager.GetActiveScene().name);
        Engine.RunFor(0.5f);
        return PhysicalCharacterCameraRigController.Instance;
    }

    // The player rig alone (with the persistent GameState), for a job that composes its own ground.
    public static PhysicalCharacterCameraRigController Rig(Vector3 position)
    {
        Scenes.FreshPlayer();
        Engine.ThrowScriptExceptions = true;
        new GameObject("Game State").AddComponent<GameState>();
        return Scenes.ComposeRig(position);
    }

    public static void RunUntil(System.Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += Time.deltaTime) Engine.Step();
        Assert.True(done(), "not reached in " + seconds + " s");
    }

    public static void Tap(KeyCode key)
    {
        Input.Press(key);
        Engine.RunFor(0.1f);
        Input.Release(key);
        Engine.Step();
    }
}
