using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Starts the game as the Player does: the boot scene, then frames until the everest level has started.
public static class GameStart
{
    public static PhysicalCharacterCameraRigController StartEverest()
    {
        Scenes.FreshPlayer();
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
}
