using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The social tab: the Facebook login and the friend invite. A failed login leaves the guest
    /// session going (ServerManager logs in as a guest again).
    /// </summary>
    public class Social : MonoBehaviour
    {
        [SerializeField]
        private Text m_statusText;
        [SerializeField]
        private Button m_inviteButton;

        private void OnEnable()
        {
            EventManager.Attach<ServerManager.FBLoginEvent>(OnFBLogin);
            ShowStatus(Facebook.Unity.FB.IsLoggedIn);
        }

        private void OnDisable()
        {
            EventManager.Detach<ServerManager.FBLoginEvent>(OnFBLogin);
        }

        public void Login()
        {
            BehaviourSingleton<AnalyticsManager>.Instance.TrackFacebookLogin("Social");
            ServerManager.Instance.FacebookLogin();
        }

        public void Invite()
        {
            ServerManager.Instance.InviteFacebookFriends();
        }

        private void OnFBLogin(ServerManager.FBLoginEvent e)
        {
            ShowStatus(e.success);
        }

        private void ShowStatus(bool loggedIn)
        {
            m_statusText.text = loggedIn ? "Logged in with Facebook" : "Playing as guest " + PlayerData.nickname;
            m_inviteButton.interactable = loggedIn;
        }
    }
}
