// IntroScene: a new player's intro and nickname prompt.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static void IntroScene()
    {
        Make<Text>("IntroText", null).text = "Welcome, commander. Choose your name: click NicknamePrompt Submit NAME";
        Make<NicknamePrompt>("NicknamePrompt", null);
    }
}
