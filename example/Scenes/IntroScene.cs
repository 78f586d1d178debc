// IntroScene: a new player's intro and nickname prompt (its button plays the click sound, as every
// Button does: see Scenes.RegisterScene).
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static void IntroScene()
    {
        Make<Text>("IntroText", null).text = "Welcome, commander. Choose your name: click NicknamePrompt Submit NAME";
        GameObject prompt = Make<NicknamePrompt>("NicknamePrompt", null).gameObject;
        prompt.AddComponent<Button>();
    }
}
