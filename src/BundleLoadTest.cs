/*
 * Downloads the ship asset bundle at startup, shows its progress in a fill image, then moves to
 * the shipyard scene. The download runs as a coroutine started from Awake. Update reads m_www
 * while it is set, and AssetsLoaded clears it before loading the scene. The bundle is kept so
 * GetSprite and GetTexture can pull assets from it afterwards.
 */
using UnityEngine;
using System.Collections;
using UI;
using UI.Popup;

public class BundleLoadTest : BehaviourSingleton<BundleLoadTest> {

    private const string ANDROID_DEV_URL = "http://assets.example/dev/Android/shipassets";
    private const string IOS_DEV_URL = "http://assets.example/dev/IOS/shipassets";
    private const string ANDROID_PROD_URL = "http://assets.example/prod/Android/shipassets";
    private const string IOS_PROD_URL = "http://assets.example/prod/IOS/shipassets";


    [SerializeField] int m_bundleVersion;
    [SerializeField] UnityEngine.UI.Image m_progressFill;

	WWW m_www;
    AssetBundle m_assetBundle;
    [SerializeField] string m_url = ANDROID_PROD_URL;

    protected override void Awake(){
        base.Awake();
        if (!m_isDestroyed)
        {
            StartCoroutine(DownloadAndCache());
        }
    }


    IEnumerator DownloadAndCache()
    {
        // Wait for the Caching system to be ready
        while (!Caching.ready){
            yield return null;
        }

		// The cache is keyed by URL and version, so raising m_bundleVersion forces a fresh
		// download. On failure the popup's only button quits the application.
		using (m_www = WWW.LoadFromCacheOrDownload (m_url, m_bundleVersion )) {
			yield return m_www;
			if (m_www.error != null) {
                BehaviourSingleton<PopupManager>.Instance.ShowWarningPopup("Error occurred", "Please check your internet connection and try again", "Quit", () =>
                {
                    Application.Quit();
                });
				yield break;
			}

			m_assetBundle = m_www.assetBundle;
			m_www.Dispose();
		}
        // Waits two seconds after loading before changing scene.
        yield return new WaitForSeconds(2);
        AssetsLoaded();
    }

    void Update(){
        try
        {
            if (m_www != null)
            {

                Debug.Log("upload " + m_www.uploadProgress);
                Debug.Log("download " + m_www.progress);

                // Any exception raised while reading progress is caught and ignored.
                m_progressFill.fillAmount = m_www.progress;
            }
        }
        catch(System.Exception)
        {
            
        }
    }

	void AssetsLoaded(){
		m_www = null;
		Application.LoadLevel("LoadShipyard");
	}

    public void GameCenterLogin(bool result){
        Debug.Log("load shipyard from gamecenter");
        if (Application.loadedLevel == 0)
        {
            Application.LoadLevel("LoadShipyard");
        }
    }

    /// <summary>
    /// Works only after the download has finished; until then m_assetBundle is null.
    /// </summary>
    public Sprite GetSprite(string name){
        return m_assetBundle.LoadAsset<Sprite>(name);
    }

    public Texture2D GetTexture(string name){
        return m_assetBundle.LoadAsset<Texture2D>(name);
    }
}
