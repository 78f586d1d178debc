/*
 * Shows the player's profile from PlayerData: name, title, level, experience fill, and a character
 * sprite that changes every m_step levels. Choosing a gender records it through Achievements.
 */
using UnityEngine;

public class Profile : MonoBehaviour 
{
	[SerializeField]
	private UnityEngine.UI.Text m_playerName;
	[SerializeField]
	private UnityEngine.UI.Text m_playerTitle;
	[SerializeField]
	private UnityEngine.UI.Text m_level;

	[SerializeField]
	private UnityEngine.UI.Image m_experienceCircle;
	[SerializeField]
	private UnityEngine.UI.Image m_character;

    [SerializeField]
    private UnityEngine.Sprite[] m_maleSprites;
    [SerializeField]
    private UnityEngine.Sprite[] m_femaleSprites;
    [SerializeField]
    private int m_step = 10;

    [SerializeField]
    private UnityEngine.GameObject m_panel;

    public void UpdateStats()
    {
        if(PlayerData.gender != PlayerData.Genders.None)
        {
            // Without a gender, m_panel is shown instead and the character sprite is left as it
            // was.
            m_character.sprite = GetProgressionSprite(PlayerData.gender, PlayerData.playerLevel);
        } else
        {
            m_panel.SetActive(true);
        }
        m_playerTitle.text = PlayerData.title;
        m_playerName.text = PlayerData.nickname;
		m_level.text = PlayerData.playerLevel.ToString();
		m_experienceCircle.fillAmount = PlayerData.experiencePercentageToNextLevel;

    }

    private Sprite GetProgressionSprite(PlayerData.Genders gender, int level)
    {
        // The sprite index is level divided by m_step using integer division: level 25 with a step
        // of 10 gives index 2. Any gender other than Female uses the male array.
        return gender == PlayerData.Genders.Female ? m_femaleSprites[level/m_step] : m_maleSprites[level/m_step];
    }

    public void SetSprite(PlayerData.Genders gender)
    {
        m_character.sprite = GetProgressionSprite(gender, PlayerData.playerLevel);
    }

    public void ChooseGender(PlayerData.Genders gender)
    {
        // Choosing a gender does not change the displayed sprite; SetSprite does that as a
        // separate call.
        PlayerData.gender = gender;
        BehaviourSingleton<Achievements>.Instance.Set("gender", (int)gender);
        BehaviourSingleton<Achievements>.Instance.SaveFile();
        BehaviourSingleton<Achievements>.Instance.UploadFile();
    }

}
