/*
 * Announces entry into a league and lets a player logged in to Facebook share it once. The post
 * uses the league's share image, its name in the text, and the name as tracking value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class LeagueUp : Popup
    {
        [SerializeField]
        Image m_logo;

        [SerializeField]
        Text m_leagueText; 

        [SerializeField]
        Animator m_animator;

        [SerializeField]
        Button m_shareButton;

        PlayerData.LeagueData m_league;

        public void EnterLeague(string league, Sprite logo, PlayerData.LeagueData data)
        {
            // A null logo keeps the sprite already on the image.
            if (logo != null)
            {
                m_logo.sprite = logo;
            }
            m_leagueText.text = league;
            m_league = data;

            if (!Facebook.Unity.FB.IsLoggedIn)
            {
                m_shareButton.gameObject.SetActive(false);
            }
        }

        public void ShareInFB()
        {
            string imageUrl = m_league.shareImageUrl;
            string text = "I have entered " + m_league.name;
            string trackingParam = m_league.name;

            ServerManager.Instance.ShareInFacebook(text, imageUrl, trackingParam);
            // Hidden after sharing so the same popup cannot share twice.
            m_shareButton.gameObject.SetActive(false);
            AnalyticsManager.Instance.TrackFacebookShare(trackingParam);
        }
    }
}
