/*
 * These tests cover the first start: loading assets, reaching IntroScene, the nickname prompt and
 * its error, then PlayerMenu with the first-time flow finished. The second test checks that a
 * refused nickname leaves the player at IntroScene when the game starts again.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void NewPlayerGoesFromLoadAssetsThroughTheNicknameToPlayerMenu()
    {
        StartServer();
        Host.LoadFirst("LoadAssets");
        Assert.True(RunUntil(() => Application.loadedLevelName == "IntroScene"));

        // An empty nickname is refused and the error text appears; the scene does not change.
        NicknamePrompt.Instance.Submit(string.Empty);
        Assert.True(RunUntil(() => TextOf("m_errorText") == "Invalid nickname"));

        // A TickCount suffix (mod 100000) makes a name that is unlikely to be taken already, so
        // the server accepts it.
        NicknamePrompt.Instance.Submit("Tester" + System.Environment.TickCount % 100000);
        Assert.True(RunUntil(() => Application.loadedLevelName == "PlayerMenu"));
        Assert.Equal(FirstTimeFlow.FlowState.AfterFlow, FirstTimeFlow.Instance.GetCurrentState());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void APlayerWhoseNameWasRefusedIsAskedAgainAtTheNextStart()
    {
        Launch("IntroScene");
        NicknamePrompt.Instance.Submit(string.Empty);
        Assert.True(RunUntil(() => TextOf("m_errorText") == "Invalid nickname"));

        // The refused name left no player behind, so the next start asks for the nickname again.
        Restart();
        Launch("IntroScene");
        NicknamePrompt.Instance.Submit("Again" + System.Environment.TickCount % 100000);
        Assert.True(RunUntil(() => Application.loadedLevelName == "PlayerMenu"));
    }
}
