using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The intro's nickname prompt: it sends the typed name to the server.
/// </summary>
public class NicknamePrompt : NonPersistentSingleton<NicknamePrompt>
{
    [SerializeField]
    private Text m_errorText;

    private void Start()
    {
        BehaviourSingleton<ServerManager>.Instance.ContinueLogin();
        UI.Doors.Instance.Open();
    }

    public void Submit(string nickname)
    {
        m_errorText.text = string.Empty;
        UI.Popup.PopupManager.Instance.ShowLoadPopup();
        BehaviourSingleton<ServerManager>.Instance.SetNickname(nickname ?? string.Empty);
    }

    public void NameFailed(string error)
    {
        m_errorText.text = error;
    }
}
