/*
 * Acts as the client's single gateway to the game server and to Facebook. Each public request
 * method fills a dictionary of form fields, usually PlayerData.sessionId and often m_configHash.
 * It hands that dictionary to CreatePostRequest, which posts to m_url plus an endpoint name,
 * retries timeouts, filters numeric error codes through ParseErrors and then calls a callback for
 * that endpoint. Callbacks parse the JSON body with Newtonsoft.Json, update PlayerData or local
 * fields, and report results through the EventManager event classes at the end of the class. Login
 * runs from Awake through FacebookLogin or GuestLogin to SessionLoaded, and the order in which
 * asynchronous replies arrive matters for the shared fields.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UI.Popup;

public class ServerManager : BehaviourSingleton<ServerManager> {
    private const string LOCAL_SERVER_PATH = "http://localhost:8888";
    private const string STAGING_SERVER_PATH = "https://staging.game-server.example";
    private const string PRODUCTION_SERVER_PATH = "https://production.game-server.example";
    /// <summary>
    /// Callbacks compare the whole response body with these strings. A body of exactly "-1" makes
    /// them raise InvalidSessionEvent instead of parsing it.
    /// </summary>
    private const string INVALID_SESSION_CODE = "-1";
    /// <summary>
    /// Only a FindLeagueOpponent request treats a body of "2" as data. OpponentFound answers it
    /// with a local enemy ship.
    /// </summary>
    private const string EMPTY_POOL_CODE = "2";

    private string m_url;

    /// <summary>
    /// When set, FetchBattle never contacts the server and picks a bundled enemy from Resources.
    /// </summary>
    [SerializeField]
    private bool m_useLocalEnemies;

    /// <summary>
    /// When set, FetchConfig returns without requesting GetConfig, so m_configHash keeps the value
    /// read in Awake.
    /// </summary>
    [SerializeField]
    private bool m_useLocalConfig;

    /// <summary>
    /// When set, Awake skips the automatic Login call, and no login starts until other code calls
    /// Login.
    /// </summary>
    [SerializeField]
    private bool m_dontLogin;

    [SerializeField]
    private bool m_useLocalServer;

    private string m_previousFBPermission;
    /// <summary>
    /// Together with m_previousAction and m_previousParams, this records the most recently started
    /// request so ReAttemptRequest can repeat it. Each CreatePostRequest call overwrites all three.
    /// </summary>
    private OneParamCB m_previousCB;
    private string m_deviceID;
    /// <summary>
    /// Hash of the last applied server config, sent with purchases, battles and tech unlocks. Awake
    /// loads it from PlayerPrefs, with "empty" as the fallback, and ConfigLoaded replaces and saves
    /// it.
    /// </summary>
    private string m_configHash = string.Empty;
    /// <summary>
    /// Read permissions requested at Facebook login. VerifyPermissions treats the login as complete
    /// only when every entry here has been granted.
    /// </summary>
    private List<string> m_fbPermissions = new List<string> { "public_profile", "user_friends" };
    /// <summary>
    /// False from the start of Login until SessionLoaded finishes. FBFriendCallback uses it to
    /// decide whether friend data can be requested yet.
    /// </summary>
    private bool m_loggedIn;

    /// <summary>
    /// Replaced by SessionLoaded only when the login reply has a retentionBattles array, and
    /// otherwise stays empty.
    /// </summary>
    private List<RetentionBattleData> m_retentionBattleList = new List<RetentionBattleData>();
    /// <summary>
    /// Null until FriendDataFetched builds it, sorted by rating from highest to lowest.
    /// </summary>
    private List<FriendData> m_friendData;

    /// <summary>
    /// Nickname sent by SetNickname. It is copied into PlayerData only when the server answers
    /// "true".
    /// </summary>
    private string m_attemptingNick = string.Empty;

    private string m_previousAction = string.Empty;
    private Dictionary<string, string> m_previousParams = new Dictionary<string, string>();

    /// <summary>
    /// Callback type for every server reply. It receives the raw response body as text.
    /// </summary>
    public delegate void OneParamCB(string result);

    //FFA stuff
    private bool m_ffaBattleResultsReceived;
    private FFADataTorlevik m_ffaBattleResultData;

    /// <summary>
    /// Facebook friend IDs waiting for a session. The list starts empty, FBFriendCallback fills it,
    /// and FetchFriendData sets it to null once the IDs are sent.
    /// </summary>
    private List<string> m_pendingFriends = new List<string>();
    
    /// <summary>
    /// True from FacebookLogin until OnLoggedIn or LoginCallback runs, so callers can tell that a
    /// Facebook login is in progress.
    /// </summary>
    private bool m_isFBLoginGoingOn;
    public bool fbLoginGoingOn { get { return m_isFBLoginGoingOn; } } 

    /// <summary>
    /// Resolves the device ID lazily. The first call reads the "device" PlayerPrefs key, or on a
    /// fresh install stores SystemInfo.deviceUniqueIdentifier there. Later calls return the cached
    /// field, so guest and Facebook logins send the same ID.
    /// </summary>
    public string GetDeviceID() {
        if (m_deviceID == null) {
            if (PlayerPrefs.HasKey("device")) {
                m_deviceID = PlayerPrefs.GetString("device");
            } else {
                m_deviceID = SystemInfo.deviceUniqueIdentifier;
                PlayerPrefs.SetString("device", m_deviceID);
            }
        }
        return m_deviceID;
    }

    public void ShareInFacebook(string caption, string spriteUrl, string linkName) {
        // Sharing needs an active Facebook session. Without one the call does nothing.
        if (!Facebook.Unity.FB.IsLoggedIn) return;

        // The link points at the app page built from FB.AppId. spriteUrl must be an absolute URI,
        // or the Uri constructor throws.
        Facebook.Unity.FB.FeedShare(string.Empty, new Uri("http://apps.facebook.com/" + Facebook.Unity.FB.AppId), linkName, caption, string.Empty, new Uri(spriteUrl));
    }

    public void FBImagePostCallback(Facebook.Unity.IResult result) { }

    protected override void Awake() {
        base.Awake();

        // Only two servers can be selected here: the local one when m_useLocalServer is set, and
        // production otherwise.
        m_url = m_useLocalServer ? LOCAL_SERVER_PATH : PRODUCTION_SERVER_PATH;

        Debug.Log("m_url " + m_url);


        // m_configHash starts as an empty string, so this load runs on the first Awake. A missing
        // key gives "empty".
        if (string.IsNullOrEmpty(m_configHash)) {
            m_configHash = PlayerPrefs.GetString("configHash", "empty");
        }

        //STOP ON VALIDATION FAILURE (DUPLICATED DATABASES)
        if (!m_isDestroyed) {
            // The setup below runs only when base.Awake has left m_isDestroyed false.
            Singleton<LocalNotificationWrapper>.Instance.CreateComebackNotifications();

            //Adjust
            try {
                // Adjust reports to its production environment only when the production server is
                // in use. The local server maps to Sandbox.
                com.adjust.sdk.AdjustEnvironment env = m_url == ServerManager.PRODUCTION_SERVER_PATH ? com.adjust.sdk.AdjustEnvironment.Production : com.adjust.sdk.AdjustEnvironment.Sandbox;
                com.adjust.sdk.AdjustConfig adjustConfig = new com.adjust.sdk.AdjustConfig("YOUR_ADJUST_APP_TOKEN", env);
                adjustConfig.setStartAutomatically(true);
                adjustConfig.setLogLevel(com.adjust.sdk.AdjustLogLevel.Info);
                // Any exception from the Adjust setup is swallowed, so the permission check and
                // the login below still run.
                com.adjust.sdk.Adjust.start(adjustConfig);
            } catch (Exception) {
            }

            if (PlayerPrefs.HasKey("FacebookPermissions")) {
                m_previousFBPermission = PlayerPrefs.GetString("FBPermissionCheck");
            }

            if (!m_dontLogin) {
                Login();
            }
        }
    }

    /// <summary>
    /// Starts a login from scratch. It clears m_loggedIn, and blocks play behind a quit-only popup
    /// when a stored RequiredVersion needs an update. Otherwise it picks the login path from the
    /// persisted loginType.
    /// </summary>
    public void Login() {
        m_loggedIn = false;

        if (PlayerPrefs.HasKey("RequiredVersion")) {
            string requiredVersion = PlayerPrefs.GetString("RequiredVersion");
            string currentVersion = BehaviourSingleton<Settings>.Instance.applicationVersionHACK;
            // UpdateNeeded compares the running version with the one saved in PlayerPrefs. When it
            // returns true, the popup's only button quits the application and no login request is
            // sent.
            bool update = Data.ConfigLoader.UpdateNeeded(currentVersion, requiredVersion);
            if (update) {
                if (!BehaviourSingleton<Doors>.Instance.IsOpen()) {
                    BehaviourSingleton<Doors>.Instance.Open();
                }
                BehaviourSingleton<PopupManager>.Instance.ShowOkPopup("Update Game", "New update available!", "Quit", Application.Quit);
                return;
            }
        }

        // FacebookLogin writes loginType 1 and GuestLogin writes 0. A missing key, as after
        // Logout, falls to the guest path.
        if (PlayerPrefs.HasKey("loginType") && PlayerPrefs.GetInt("loginType") == 1) {
            FacebookLogin();
        } else {
            GuestLogin();
        }
    }

    #region general
    /// <summary>
    /// Handles the AuthenticationServer reply, a JSON object. The keys sessionID, nickname,
    /// softCurrency, hardCurrency, level, exp, rating, leagueWins, leagueLosses and achievements
    /// are read through the indexer and must be present. A missing one throws KeyNotFoundException
    /// before m_loggedIn is set. The keys retentionBattles, ffaCD, timeToNextDaily, dailyProgress
    /// and ffaShips are optional.
    /// </summary>
    void SessionLoaded(string playerDataJson) {
        Debug.Log(playerDataJson);

        Dictionary<string, object> playerData = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(playerDataJson);

        // The session ID is stored first because every later request sends it, including
        // FetchConfig below.
        PlayerData.sessionId = (string)playerData["sessionID"];
        Debug.Log("Got sessionID");

        if (playerData.ContainsKey("retentionBattles")) {
            m_retentionBattleList = Newtonsoft.Json.Linq.JArray.Parse(playerData["retentionBattles"].ToString()).ToObject<List<RetentionBattleData>>();
        }

        if (playerData.ContainsKey("ffaCD")) {
            // Json.NET stores integers in object values as long, which Convert.ToInt64 accepts
            // directly.
            PlayerData.FFATimer = Convert.ToInt64(playerData["ffaCD"]);
            Singleton<LocalNotificationWrapper>.Instance.CreateFFANotification();
        }

        PlayerData.nickname = (string)playerData["nickname"];
        PlayerData.softCurrency = Convert.ToInt32(playerData["softCurrency"]);
        PlayerData.hardCurrency = Convert.ToInt32(playerData["hardCurrency"]);
        PlayerData.playerLevel = Convert.ToInt32(playerData["level"]);
        PlayerData.playerExperience = Convert.ToInt64(playerData["exp"]);

        PlayerData.rating = Convert.ToInt32(playerData["rating"]);
        PlayerData.wins = Convert.ToInt32(playerData["leagueWins"]);
        PlayerData.losses = Convert.ToInt32(playerData["leagueLosses"]);
        
        // -1 marks daily-quest values the server did not send. HandleBattleRewards uses the same
        // default.
        if (playerData.ContainsKey("timeToNextDaily")) {
            PlayerData.timeToNextDaily = Convert.ToInt32(playerData["timeToNextDaily"]);
        } else {
            PlayerData.timeToNextDaily = -1;
        }

        if (playerData.ContainsKey("dailyProgress")) {
            PlayerData.dailyProgress = Convert.ToInt32(playerData["dailyProgress"]);
        } else {
            PlayerData.dailyProgress = -1;
        }

        Debug.Log("Achievements: " + playerData["achievements"]);
        // Achievements must be loaded before the IntroShown check below reads them.
        BehaviourSingleton<Achievements>.Instance.DeserializeData((string)playerData["achievements"]);

        if (playerData.ContainsKey("ffaShips"))
            PlayerData.FFAShips = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>((string)playerData["ffaShips"]);

        // Config is requested on every login, whichever branch follows.
        FetchConfig();

        // A player who has not seen the intro is sent to IntroScene instead of loading ships and
        // techs, and NicknameCallback later sets IntroShown. Any other player goes through
        // ContinueLogin at once.
        if (BehaviourSingleton<Achievements>.Instance.Get("IntroShown") == 0) {
            if (Application.loadedLevelName != "IntroScene")
                BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("IntroScene");
        } else
            ContinueLogin();

        // Set only after the requests above have started, so a friend list that arrives later goes
        // straight to FetchFriendData.
        m_loggedIn = true;

        //FETCH FRIEND DATA AFTER LOGIN SINCE SOMETIMES FRIEND DATA GETS HERE FIRST
        if (m_pendingFriends != null) {
            // While m_pendingFriends is still its initial empty list, FetchFriendData sends
            // nothing. With a list from FBFriendCallback, it sends the list and nulls the field.
            FetchFriendData();
        }
    }

    //WAIT UNTIL ACHIEVEMENTS ARE LOADED
    public void ContinueLogin() {
        // In the Nickname state ships are skipped, because NicknameCallback loads them once the
        // name is accepted. Unlocked techs load in every state.
        if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() != FirstTimeFlow.FlowState.Nickname) {
            LoadShips();
        }
        LoadUnlockedTechs();
    }

    /// <summary>
    /// All login types share the AuthenticationServer endpoint. SessionLoaded receives the reply
    /// only when ParseErrors does not treat it as an error code.
    /// </summary>
    private void LoadSessionKey(Dictionary<string, string> parameters) {
        StartCoroutine(CreatePostRequest(parameters, "AuthenticationServer", SessionLoaded));
    }

    /// <summary>
    /// Asks VerifyNickname to accept a name for the current session. The name is kept in
    /// m_attemptingNick until NicknameCallback decides.
    /// </summary>
    public void SetNickname(string s) {
        m_attemptingNick = s;

        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["nickname"] = s;
        StartCoroutine(CreatePostRequest(parameters, "VerifyNickname", NicknameCallback));
        Debug.Log("trying to set " + s);
    }

    /// <summary>
    /// The body "true" applies the name, marks the intro as shown, ends the first-time flow and
    /// loads ships. Any other body is read as a numeric code, because ParseErrors lets INVALID_NICK
    /// and NICK_TAKEN through to this callback, and only NICK_TAKEN gets its own message. The load
    /// popup is hidden in both cases.
    /// </summary>
    void NicknameCallback(string result) {
        if (result.Equals("true")) {
            PlayerData.nickname = m_attemptingNick;
            BehaviourSingleton<Achievements>.Instance.Set("IntroShown", 1);
            BehaviourSingleton<FirstTimeFlow>.Instance.SetState(FirstTimeFlow.FlowState.AfterFlow);
            LoadShips();
        } else {
            string error = "Invalid nickname";
            int resultCode = Convert.ToInt32(result);
            if (resultCode == ErrorCodeData.NICK_TAKEN) {
                error = "Nickname taken";
            }
            NonPersistentSingleton<NicknamePrompt>.Instance.NameFailed(error);
        }
        BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
    }

    #endregion general

    #region facebook

    /// <summary>
    /// Persists loginType 1 so later Login calls take this path. It then initializes the Facebook
    /// SDK if needed. After a fresh initialization InitHacks delays OnInit by a second, while an
    /// SDK that is already initialized goes to OnInit at once.
    /// </summary>
    public void FacebookLogin() {
        m_isFBLoginGoingOn = true;
        Debug.Log("want to logn with facbeook!");

        PlayerPrefs.SetInt("loginType", 1);
        if (!Facebook.Unity.FB.IsInitialized) {
            Facebook.Unity.FB.Init(InitHacks);
        } else {
            OnInit();
        }
        
        //log in to fb
        //then call login complete based on response
    }

    void InitHacks() {
        StartCoroutine(DelayedFBInit());
    }

    /// <summary>
    /// An existing Facebook session skips the login dialog and goes straight to the server login.
    /// Otherwise any stale session is logged out, read permissions are requested, and LoginCallback
    /// handles the outcome.
    /// </summary>
    void OnInit() {

        if (Facebook.Unity.FB.IsLoggedIn) {
            Debug.Log("permissions ok, continue!");
            OnLoggedIn();
            EventManager.Send(new FBLoginEvent { success = true });
        } else {
            Facebook.Unity.FB.LogOut();
            Debug.Log("request permissions");
            Facebook.Unity.FB.LogInWithReadPermissions(m_fbPermissions, LoginCallback);
        }
    }

    /// <summary>
    /// Waits one second of scaled game time before running OnInit.
    /// </summary>
    IEnumerator DelayedFBInit() {
        yield return new WaitForSeconds(1.0f);
        OnInit();
    }

    /// <summary>
    /// Checks a Graph permissions reply shaped as {"data":[{"permission":..,"status":..}]}. An
    /// error, or any entry of m_fbPermissions without status "granted", triggers a new permission
    /// request. Only when every entry is granted does the server login start. Example:
    /// public_profile granted and user_friends declined leaves user_friends missing, so permissions
    /// are requested again.
    /// </summary>
    void VerifyPermissions(Facebook.Unity.IResult response) {
        if (response.Error != null) {
            Debug.Log("permissions not ok!");
            RequestFBPermissions();
        } else {
            Debug.Log("permissions ok!");
            //verify that all permissions exist
            bool permissionMissing = false;
            var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(response.RawResult);
            var data = sd["data"];

            var permissions = Newtonsoft.Json.Linq.JArray.Parse(data.ToString()).ToObject<List<Dictionary<string, string>>>();

            List<string> grantedPermissions = new List<string>();

            foreach (var d in permissions) {
                // Entries with any other status, such as declined, are left out of the granted
                // list.
                if (d["status"] == "granted") {
                    grantedPermissions.Add(d["permission"]);
                }
            }

            foreach (var p in m_fbPermissions) {
                if (!grantedPermissions.Contains(p)) {
                    permissionMissing = true;
                    break;
                }
            }

            if (permissionMissing) {
                Debug.Log("need to rerequest!");
                RequestFBPermissions();
            } else {
                Debug.Log("everything ok!");
                OnLoggedIn();
                EventManager.Send(new FBLoginEvent { success = true });
            }
        }

    }

    /// <summary>
    /// Shows the read-permission dialog again. LoginCallback handles the result, as it does for
    /// OnInit.
    /// </summary>
    void RequestFBPermissions() {
        Facebook.Unity.FB.LogInWithReadPermissions(m_fbPermissions, LoginCallback);
    }

    /// <summary>
    /// Handles three outcomes. An SDK error only reports failure. A dialog that ends without a
    /// session reports failure and falls back to a guest login. A session reports success and
    /// starts the server login. m_isFBLoginGoingOn is cleared after every branch.
    /// </summary>
    void LoginCallback(Facebook.Unity.IResult result) {
        if (result.Error != null) {
            Debug.Log("Error: " + result.Error);
            FBLoginEvent fbLEvent = new FBLoginEvent();
            fbLEvent.success = false;
            EventManager.Send(fbLEvent);
        } else if (!Facebook.Unity.FB.IsLoggedIn) {
            Debug.Log("Player cancelled login");
            FBLoginEvent fbLEvent = new FBLoginEvent();
            fbLEvent.success = false;
            EventManager.Send(fbLEvent);
            GuestLogin();
        } else {
            Debug.Log("Logged in with facebook");
            EventManager.Send(new FBLoginEvent { success = true });
            OnLoggedIn();
        }
        m_isFBLoginGoingOn = false;
    }

    /// <summary>
    /// Sends the device ID and the current access token to AuthenticationServer. Without waiting
    /// for that reply, it asks the Graph API for the friend list. The two replies can arrive in
    /// either order, which is why friend IDs are parked in m_pendingFriends and gated on
    /// m_loggedIn.
    /// </summary>
    void OnLoggedIn() {
        m_isFBLoginGoingOn = false;

        Debug.Log("OnLoggedIn " + Facebook.Unity.AccessToken.CurrentAccessToken.UserId);

        // FBPermissionCheck is stored as the running application version string.
        m_previousFBPermission = BehaviourSingleton<Settings>.Instance.applicationVersionHACK;
        PlayerPrefs.SetString("FBPermissionCheck", m_previousFBPermission);

        var parameters = new Dictionary<string, string>();
        parameters["deviceID"] = GetDeviceID();
        parameters["loginType"] = "facebook";
        parameters["fbAuth"] = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
        LoadSessionKey(parameters);

        Facebook.Unity.FB.API("/me/friends?fields=name,id", Facebook.Unity.HttpMethod.GET, FBFriendCallback);
    }

    /// <summary>
    /// Collects the id of each friend in the Graph reply's data array. On error nothing is stored,
    /// so no friend data is fetched for this login.
    /// </summary>
    void FBFriendCallback(Facebook.Unity.IResult result) {
        if (result.Error != null) {
            Debug.Log("error " + result.Error);
            return;
        }

        Debug.Log("fb result: " + result.RawResult);

        var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result.RawResult);
        var data = sd["data"];

        var friendList = Newtonsoft.Json.Linq.JArray.Parse(data.ToString()).ToObject<List<Dictionary<string, string>>>();

        List<string> friends = new List<string>();

        foreach (var f in friendList) {
            friends.Add(f["id"]);
        }

        //delay the request until loaded
        m_pendingFriends = friends;

        // If SessionLoaded has already run, the fetch happens now. Otherwise SessionLoaded picks
        // up m_pendingFriends when it finishes.
        if (m_loggedIn) {
            FetchFriendData();
        }
    }

    /// <summary>
    /// Sends the parked friend IDs as one JSON array and sets the field to null before the request
    /// starts. Whichever of SessionLoaded or FBFriendCallback calls second therefore finds nothing
    /// to send. Example: ["12","34"] is posted once as friendJson.
    /// </summary>
    public void FetchFriendData() {
        if ((m_pendingFriends == null) || (m_pendingFriends.Count == 0)) {
            return;
        }

        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["friendJson"] = Newtonsoft.Json.JsonConvert.SerializeObject(m_pendingFriends);
        m_pendingFriends = null;

        StartCoroutine(CreatePostRequest(parameters, "GetFriendData", FriendDataFetched));
    }

    /// <summary>
    /// Expects a JSON array of objects that each have a nickname and a rating. Each reply replaces
    /// m_friendData entirely.
    /// </summary>
    public void FriendDataFetched(string result) {
        var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(result);

        m_friendData = new List<FriendData>();

        for (int i = 0; i < sd.Count; i++) {
            string nickname = (string)sd[i]["nickname"];
            int rating = Convert.ToInt32(sd[i]["rating"]);
            FriendData newData = new FriendData(nickname, rating);
            m_friendData.Add(newData);
        }

        m_friendData.Sort(FriendSort);
    }

    /// <summary>
    /// Orders by rating from highest to lowest. For example, x at 1500 and y at 1200 returns -1,
    /// which puts x first. List.Sort is not stable, so players with equal ratings keep no set
    /// order.
    /// </summary>
    int FriendSort(FriendData x, FriendData y) {
        if (x.rating > y.rating)
            return -1;
        else if (x.rating < y.rating)
            return 1;
        else
            return 0;
    }

    public void InviteFacebookFriends() {
        if (!Facebook.Unity.FB.IsLoggedIn) {
            return;
        }

        // app_non_users limits the invite dialog to friends who do not yet use the app.
        var filtersList = new List<object>() { "app_non_users" };

        // The message and the title are localization keys, resolved by Localizer.Convert before
        // the dialog opens.
        Facebook.Unity.FB.AppRequest(
           BehaviourSingleton<Utils.Localizer>.Instance.Convert("%FB_INVITE_MESSAGE%"),
           null,
           filtersList,
           null,
           0,
           string.Empty,
            BehaviourSingleton<Utils.Localizer>.Instance.Convert("%FB_INVITE_TITLE%"),
           InviteCallback);

    }

    public void InviteCallback(Facebook.Unity.IResult result) {
        Debug.Log("invite callback yay");
    }

    #endregion facebook

    #region shipyard and leagues

    /// <summary>
    /// Turns the stats JSON string of the named module prefab into a dictionary. Values are
    /// Json.NET objects, so integers come back as long.
    /// </summary>
    public Dictionary<string, object> GetModuleStats(string moduleName) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(BehaviourSingleton<Data.ModuleDatabase>.Instance.GetModulePrefab(moduleName).GetStats());
    }

    /// <summary>
    /// ShipUploadCompleteEvent is always sent, even after an invalid session. A taken upload
    /// reloads the ships, so the shipyard and battles use the saved ship.
    /// </summary>
    void ShipUploaded(string s) {
        Debug.Log(s);
        if (s.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else {
            LoadShips();
        }

        var ev = new ShipUploadCompleteEvent();
        EventManager.Send(ev);
    }

    /// <summary>
    /// Posts a ship's data for a slot. bool.ToString sends battleReady as "True" or "False", with a
    /// capital letter.
    /// </summary>
    public void UploadShip(string ship, int slot, bool battleReady) {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["data"] = ship;
        parameters["slot"] = slot.ToString();
        parameters["battleReady"] = battleReady.ToString();
        StartCoroutine(CreatePostRequest(parameters, "UploadShip", ShipUploaded));
    }

    /// <summary>
    /// The usingHard field is added only for locked purchases. Otherwise it is absent rather than
    /// "false".
    /// </summary>
    public void PurchaseShip(string ship, int slot, bool isLockedPurchase = false) {
        Debug.Log(ship);
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["data"] = ship;
        parameters["slot"] = slot.ToString();
        parameters["configHash"] = m_configHash;
        if (isLockedPurchase) {
            parameters["usingHard"] = "true";
        }
        StartCoroutine(CreatePostRequest(parameters, "BuyShip", ShipBought));
    }

    /// <summary>
    /// Reloads ships, then reports what the purchase cost. Each currency delta is the old
    /// PlayerData value minus the server's new value, and a missing new value counts as no change.
    /// Example: soft 500 before and newSoftValue 350 give softUsed 150, and no newHardValue gives
    /// hardUsed 0. PlayerData itself is not changed here; the event carries the values.
    /// </summary>
    void ShipBought(string result) {
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        }
        Debug.Log(result);

        var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

        LoadShips();

        int currentSoft = PlayerData.softCurrency;
        int currentHard = PlayerData.hardCurrency;

        if (sd.ContainsKey("newSoftValue")) {
            currentSoft = Convert.ToInt32(sd["newSoftValue"]);
        }
        if (sd.ContainsKey("newHardValue")) {
            currentHard = Convert.ToInt32(sd["newHardValue"]);
        }

        int softUsed = PlayerData.softCurrency - currentSoft;
        int hardUsed = PlayerData.hardCurrency - currentHard;

        // success must be present as a JSON boolean, because the unboxing cast fails on any other
        // type.
        EventManager.Send(new ShipPurchaseEvent { success = (bool)sd["success"], newHardValue = currentHard, newSoftValue = currentSoft, hardUsed = hardUsed, softUsed = softUsed });
    }
    #endregion shipyard and leagues

    #region FFA stuff

    /// <summary>
    /// Sends the same fields as PurchaseShip, without the hard-currency option, to the FFA
    /// endpoint. The ship list is not reloaded afterwards.
    /// </summary>
    public void PurchaseFFAShip(string ship, int slot) {
        Debug.Log(ship);
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["data"] = ship;
        parameters["slot"] = slot.ToString();
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "PurchaseFFAShip", FFAShipBought));
    }

    /// <summary>
    /// Uses the same currency arithmetic as ShipBought but sends FFAShipPurchaseEvent.
    /// </summary>
    void FFAShipBought(string result) {
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        }

        Debug.Log(result);

        var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

        int currentSoft = PlayerData.softCurrency;
        int currentHard = PlayerData.hardCurrency;
        
        if (sd.ContainsKey("newSoftValue")) {
            currentSoft = Convert.ToInt32(sd["newSoftValue"]);
        }

        if (sd.ContainsKey("newHardValue")) {
            currentHard = Convert.ToInt32(sd["newHardValue"]);
        }

        int softUsed = PlayerData.softCurrency - currentSoft;
        int hardUsed = PlayerData.hardCurrency - currentHard;

        EventManager.Send(new FFAShipPurchaseEvent { success = (bool)sd["success"], newHardValue = currentHard, newSoftValue = currentSoft, hardUsed = hardUsed, softUsed = softUsed });
    }

    /// <summary>
    /// Clears ffaBattleResultsReceived before the request, so code polling the flag waits for this
    /// battle's result rather than a previous one.
    /// </summary>
    public void EnterFFABattle() {
        m_ffaBattleResultsReceived = false;

        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["configHash"] = m_configHash;

        StartCoroutine(CreatePostRequest(parameters, "EnterFFABattle", FFAResultsIn));
    }

    /// <summary>
    /// Parses the battle into m_ffaBattleResultData. It then uses the ships of the first replay
    /// entry for analytics: their count and the mean requiredLevel of their blueprints. Example:
    /// blueprint levels 3, 5 and 7 give 15 / 3 = 5.0. The flag becomes true only after every step
    /// succeeds.
    /// </summary>
    void FFAResultsIn(string result) {
        Debug.Log(result);
        try {
            m_ffaBattleResultData = Newtonsoft.Json.JsonConvert.DeserializeObject<FFADataTorlevik>(result);

            int avgFleetLevel = 0;
            int shipCount = 0;

            // An empty replay list throws here, and the exception is handled by the catch below.
            var list = m_ffaBattleResultData.replay[0].ships;

            shipCount = list.Count;

            // The FFA cooldown from the reply resets the timer and its local notification.
            PlayerData.FFATimer = m_ffaBattleResultData.ffaCD;
            Singleton<LocalNotificationWrapper>.Instance.CreateFFANotification();

            foreach (var s in list) {
                avgFleetLevel += BehaviourSingleton<Data.BlueprintDatabase>.Instance.GetBlueprint(s.ship).requiredLevel;
            }

            BehaviourSingleton<AnalyticsManager>.Instance.TrackFFABattle(shipCount, (float)avgFleetLevel / (float)shipCount, m_ffaBattleResultData.xpReward);

            m_ffaBattleResultsReceived = true;

        } catch (Exception) {
            // On any failure, a popup offers a reload through the LoadAssets scene, and the
            // exception is rethrown to the caller.
            BehaviourSingleton<PopupManager>.Instance.ShowOkPopup("Fleet battle error", "Unknown error occured.", "Reload", () => BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("LoadAssets"));
            throw;
        }
    }

    /// <summary>
    /// Polled by callers after EnterFFABattle. ffaBattleResultData is complete only once this is
    /// true.
    /// </summary>
    public bool ffaBattleResultsReceived {
        get {
            return m_ffaBattleResultsReceived;
        }
    }

    #endregion FFA stuff

    /// <summary>
    /// Requests the ship list. ShipsLoaded chains into FetchTimers, so every ship reload also
    /// refreshes repair timers.
    /// </summary>
    public void LoadShips() {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        StartCoroutine(CreatePostRequest(parameters, "GetShipData", ShipsLoaded));
    }

    /// <summary>
    /// Expects a JSON array of strings, one per ship, which is passed unchanged in
    /// ShipsLoadedEvent.
    /// </summary>
    void ShipsLoaded(string data) {
        if (data.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else {
            Debug.Log("Entering shipyard for player " + PlayerData.nickname);
            Debug.Log("data " + data);

            var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(data);

            ShipsLoadedEvent se = new ShipsLoadedEvent();
            se.ships = sd;
            EventManager.Send(se);
        }

        // Runs even after an invalid session, so a timer request follows every ship reply.
        FetchTimers();
    }

    /// <summary>
    /// Only raises InvalidSessionEvent. It neither clears the session nor starts a new login.
    /// </summary>
    void InvalidSessionKey() {
        Debug.Log("Invalid session key!");
        var invalidEvent = new InvalidSessionEvent();
        EventManager.Send(invalidEvent);
    }

    /// <summary>
    /// Picks a random TextAsset under Resources/EnemyShips as the opponent. Random.Range with int
    /// bounds excludes the upper bound, so with 4 assets the index is 0 to 3. Local opponents get a
    /// reroll price of 0.
    /// </summary>
    void SendLocalShipToBattle() {
        TextAsset[] availableEnemies = Resources.LoadAll<TextAsset>("EnemyShips/");
        int chosenEnemy = UnityEngine.Random.Range(0, availableEnemies.Length);

        EnemyShipLoaded es = new EnemyShipLoaded();
        es.enemyJSON = availableEnemies[chosenEnemy].text;
        //set reroll specs
        es.rerollPrice = 0;
        EventManager.Send(es);
    }

    /// <summary>
    /// practice and reroll are sent only when true. The optional callback is passed as
    /// CreatePostRequest's failCB, so it runs only on a transport failure or a server error code,
    /// never on success.
    /// </summary>
    public void FetchBattle(int slot, bool isPractice = false, bool isReroll = false, OneParamCB callback = null) {
        if (m_useLocalEnemies) {
            SendLocalShipToBattle();
        } else {
            var parameters = new Dictionary<string, string>();
            parameters["sessionID"] = PlayerData.sessionId;
            parameters["slot"] = slot.ToString();
            parameters["configHash"] = m_configHash;
            if (isPractice) {
                parameters["practice"] = "true";
            }
            if (isReroll) {
                parameters["reroll"] = "true";
            }

            StartCoroutine(CreatePostRequest(parameters, "FindLeagueOpponent", OpponentFound, callback));
        }
    }

    /// <summary>
    /// Falls back to a local ship when the body is "2" or the opponent field is "empty". Otherwise
    /// newHardValue, when present, is written straight to PlayerData, unlike in the purchase
    /// callbacks, and the next reroll price defaults to 0.
    /// </summary>
    void OpponentFound(string result) {
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else if (result.Equals(EMPTY_POOL_CODE)) {
            SendLocalShipToBattle();
        } else {
            Debug.Log(result);

            var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

            if (((string)sd["opponent"]).Equals("empty")) {
                SendLocalShipToBattle();
            } else {
                if (sd.ContainsKey("newHardValue")) {
                    PlayerData.hardCurrency = Convert.ToInt32(sd["newHardValue"]);
                }
                int rerollPrice = 0;
                if (sd.ContainsKey("nextRerollPrice")) {
                    rerollPrice = Convert.ToInt32(sd["nextRerollPrice"]);
                }
                EnemyShipLoaded es = new EnemyShipLoaded();
                // opponent is itself a string, which is passed unparsed as the enemy JSON.
                es.enemyJSON = (string)sd["opponent"];
                es.rerollPrice = rerollPrice;
                EventManager.Send(es);
            }
        }
    }

    /// <summary>
    /// Persists loginType 0 so the next Login takes the guest path. Only the device ID is sent,
    /// with loginType "guest".
    /// </summary>
    public void GuestLogin() {
        PlayerPrefs.SetInt("loginType", 0);
        var parameters = new Dictionary<string, string>();
        parameters["deviceID"] = GetDeviceID();
        parameters["loginType"] = "guest";
        StartCoroutine("LoadSessionKey", parameters);
    }

    /// <summary>
    /// Sends the recorded battle replay together with the config hash. HandleBattleRewards applies
    /// the result.
    /// </summary>
    public void CashRewardForBattle(string replay) {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["replay"] = replay;
        parameters["configHash"] = m_configHash;

        StartCoroutine(CreatePostRequest(parameters, "VerifyBattleResult", HandleBattleRewards));
    }

    /// <summary>
    /// Handles three outcomes. An empty body raises a BattleRewardEvent with error set. A body
    /// containing "Cheater" raises one with only cheater set. Otherwise each optional field is
    /// read, with a default when missing. An empty body reaches this callback because ParseErrors
    /// cannot parse it as a number and passes it on as data.
    /// </summary>
    void HandleBattleRewards(string result) {
        if (!string.IsNullOrEmpty(result)) {

            if (result.Equals(INVALID_SESSION_CODE)) {
                InvalidSessionKey();
            } else {
                bool cheater = result.Contains("Cheater");
                if (!cheater) {

                    Debug.Log(result);
                    // Every value is deserialized as a string, so nested objects must arrive as
                    // JSON strings and numbers are converted from text.
                    var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(result);

                    int softGain = 0;
                    int hardGain = 0;
                    long experienceGain = 0;
                    int rating = 0;
                    int enemyRating = 0;

                    bool canSell = false;
                    int hardReward = 0;

                    // -1 stands for daily values missing from the reply, matching SessionLoaded.
                    int dailyProgress = -1;
                    int timeToNext = -1;

                    bool shipEmptied = false;
                    int hardFromEmpty = 0;

                    if (sd.ContainsKey("rewardMoney")) {
                        softGain = Convert.ToInt32(sd["rewardMoney"]);
                    }
                    if (sd.ContainsKey("rewardHard")) {
                        hardGain = Convert.ToInt32(sd["rewardHard"]);
                    }
                    if (sd.ContainsKey("xp")) {
                        experienceGain = Convert.ToInt64(sd["xp"]);
                    }
                    if (sd.ContainsKey("rating")) {
                        rating = Convert.ToInt32(sd["rating"]);
                    }
                    if (sd.ContainsKey("enemyRating")) {
                        enemyRating = Convert.ToInt32(sd["enemyRating"]);
                    }
                    if (sd.ContainsKey("canSell")) {
                        canSell = Convert.ToBoolean(sd["canSell"]);
                    }
                    if (sd.ContainsKey("hardReward")) {
                        hardReward = Convert.ToInt32(sd["hardReward"]);
                    }
                    if (sd.ContainsKey("timeToNextDaily")) {
                        // Going through decimal lets a fractional value be parsed. Convert.ToInt32
                        // then rounds half to even, so "12.5" becomes 12 and "13.5" becomes 14.
                        timeToNext = Convert.ToInt32(Convert.ToDecimal(sd["timeToNextDaily"]));
                    }
                    if (sd.ContainsKey("dailyProgress")) {
                        dailyProgress = Convert.ToInt32(sd["dailyProgress"]);
                    }
                    if (sd.ContainsKey("shipEmptied")) {
                        shipEmptied = Convert.ToBoolean(sd["shipEmptied"]);
                    }
                    if (sd.ContainsKey("moneyFromEmpty")) {
                        hardFromEmpty = Convert.ToInt32(sd["moneyFromEmpty"]);
                    }

                    // Written unconditionally, so a reply without timeToNextDaily sets it to -1.
                    PlayerData.timeToNextDaily = timeToNext;

                    // Analytics fire only when progress changes. For example, 2 before and 3 now
                    // tracks 3, while equal values are skipped.
                    if (PlayerData.dailyProgress != dailyProgress) {
                        BehaviourSingleton<AnalyticsManager>.Instance.TrackDailyQuest(dailyProgress);
                    }

                    PlayerData.dailyProgress = dailyProgress;

                    if (sd.ContainsKey("dailyRewards")) {
                        // dailyRewards is a second JSON document inside a string. An empty string
                        // leaves DailyQuest untouched.
                        string daily = sd["dailyRewards"];
                        Debug.Log("rewards: " + daily);
                        if (!string.IsNullOrEmpty(daily)) {
                            DailyQuest.dailyComplete = true;
                            var dailySD = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(daily);
                            DailyQuest.rewardHard = Convert.ToInt32(dailySD["hardReward"]);
                            DailyQuest.rewardSoft = Convert.ToInt32(dailySD["softReward"]);
                            DailyQuest.rewardXP = Convert.ToInt32(dailySD["xpReward"]);
                        }
                    }

                    var battleResult = new BattleRewardEvent();
                    battleResult.softGain = softGain;
                    battleResult.hardGain = hardGain;
                    battleResult.experienceGain = experienceGain;
                    battleResult.rating = rating;
                    battleResult.enemyRating = enemyRating;

                    battleResult.canSellShip = canSell;
                    battleResult.shipSellHardReward = hardReward;

                    battleResult.shipEmptied = shipEmptied;
                    battleResult.hardFromEmptying = hardFromEmpty;

                    EventManager.Send(battleResult);
                } else {
                    var cheaterReward = new BattleRewardEvent();
                    cheaterReward.cheater = true;
                    EventManager.Send(cheaterReward);
                }
            }
        } else {
            // For an empty body, the error flag tells this case apart from a cheater result, which
            // has error false.
            BattleRewardEvent battleResult = new BattleRewardEvent();
            battleResult.cheater = false;
            battleResult.error = true;
            EventManager.Send(battleResult);
        }
    }

    /// <summary>
    /// Sends the literal "empty" as configHash rather than the stored m_configHash.
    /// </summary>
    public void FetchConfig() {
        if (m_useLocalConfig) {
            return;
        }
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["configHash"] = "empty";
        StartCoroutine(CreatePostRequest(parameters, "GetConfig", ConfigLoaded));
    }

    /// <summary>
    /// An empty body is ignored. Otherwise the reply must hold hash and file. The hash is saved to
    /// PlayerPrefs so that Awake reuses it on the next start, and the file is applied through
    /// ConfigLoader.
    /// </summary>
    void ConfigLoaded(string result) {
        if (result.Length > 0) {
            if (result.Equals(INVALID_SESSION_CODE)) {
                InvalidSessionKey();
            } else {
                Debug.Log(result);
                var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(result);

                m_configHash = sd["hash"];
                PlayerPrefs.SetString("configHash", m_configHash);

                Data.ConfigLoader.ApplyConfig(sd["file"]);
            }
        }
    }

    public void FetchTimers() {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        StartCoroutine(CreatePostRequest(parameters, "GetTimers", TimersReceived));
    }

    /// <summary>
    /// Expects a JSON object with integer keys, such as {"0":{"repairTime":30,"durability":80}},
    /// and Json.NET converts the keys to int. Each entry feeds both dictionaries under the same
    /// key. Shipyard then receives them and TimersLoadedEvent is sent.
    /// </summary>
    void TimersReceived(string result) {
        Debug.Log("timers " + result);
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else {
            var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, Dictionary<string, int>>>(result);

            Dictionary<int, float> timers = new Dictionary<int, float>();
            Dictionary<int, int> durabilities = new Dictionary<int, int>();

            foreach (var kv in sd) {
                Debug.Log(kv.Value.GetType());

                var value = kv.Value;

                // A missing repairTime or durability throws KeyNotFoundException and stops the
                // method before Shipyard is updated.
                timers.Add(kv.Key, (float)value["repairTime"]);
                durabilities.Add(kv.Key, value["durability"]);
            }

            BehaviourSingleton<Shipyard>.Instance.SetTimerAndDurabilities(timers, durabilities);

            var tle = new TimersLoadedEvent();
            EventManager.Send(tle);
        }
    }

    public void LoadUnlockedTechs() {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        StartCoroutine(CreatePostRequest(parameters, "GetTechs", TechsLoaded));
    }

    /// <summary>
    /// The reply is a JSON array of tech names. The same list object is stored in
    /// PlayerData.techUnlocks and carried in UnlockedTechsLoaded.
    /// </summary>
    void TechsLoaded(string result) {
        Debug.Log("techs: " + result);
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else {
            List<string> unlockList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(result);

            PlayerData.techUnlocks = unlockList;

            UnlockedTechsLoaded unlocks = new UnlockedTechsLoaded();

            unlocks.unlockList = unlockList;

            EventManager.Send(unlocks);
        }
    }

    public void UnlockTech(string p) {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["tech"] = p;
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "UnlockTech", TechUnlocked));
    }

    /// <summary>
    /// Uses the same old-minus-new currency delta as the shop callbacks, then sends
    /// TechPurchaseEvent.
    /// </summary>
    void TechUnlocked(string result) {
        if (result.Equals(INVALID_SESSION_CODE)) {
            Debug.Log("Invalid session");
            InvalidSessionKey();
        } else {
            var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

            int currentSoft = PlayerData.softCurrency;
            int currentHard = PlayerData.hardCurrency;

            if (sd.ContainsKey("newSoftValue")) {
                currentSoft = Convert.ToInt32(sd["newSoftValue"]);
            }
            if (sd.ContainsKey("newHardValue")) {
                currentHard = Convert.ToInt32(sd["newHardValue"]);
            }

            int softUsed = PlayerData.softCurrency - currentSoft;
            int hardUsed = PlayerData.hardCurrency - currentHard;

            EventManager.Send(new TechPurchaseEvent { success = (bool)sd["success"], newHardValue = currentHard, newSoftValue = currentSoft, hardUsed = hardUsed, softUsed = softUsed });
        }
    }

    public void LoadLeaderboard() {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        StartCoroutine(CreatePostRequest(parameters, "GetLeaderboard", LeaderboardsLoaded));
    }

    /// <summary>
    /// The reply list replaces PlayerData.leaderboard and is also carried in the event.
    /// </summary>
    void LeaderboardsLoaded(string result) {
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else {
            Debug.Log(result);
            List<PlayerData.LeaderBoardItem> leaderboard = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PlayerData.LeaderBoardItem>>(result);
            PlayerData.leaderboard = leaderboard;
            var le = new LeaderboardLoadedEvent();
            le.leaderboard = leaderboard;
            EventManager.Send(le);
        }
    }

    public string url {
        get { return m_url; }
    }

    /// <summary>
    /// Verifies an earlier purchase against the same PurchaseVerificator endpoint as
    /// VerifyPurchase, but with no failCB. A transport failure or a server code therefore does not
    /// register the item for retry again.
    /// </summary>
    public void VerifyQueuedPurchase(string bundle, string platform, string purchaseID) {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["platform"] = platform;
        parameters["bundle"] = bundle;
        parameters["purchaseID"] = purchaseID;

        StartCoroutine(CreatePostRequest(parameters, "PurchaseVerificator", QueuesPurchaseVerified));
    }

    /// <summary>
    /// Unlike PurchaseVerified, reads no bundle and never calls RegisterPreviousItemForRetry.
    /// </summary>
    void QueuesPurchaseVerified(string result) {
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else {
            var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

            int newSoftValue = PlayerData.softCurrency;
            int newHardValue = PlayerData.hardCurrency;
            if (sd.ContainsKey("newSoftValue")) {
                newSoftValue = Convert.ToInt32(sd["newSoftValue"]);
            }
            if (sd.ContainsKey("newHardValue")) {
                newHardValue = Convert.ToInt32(sd["newHardValue"]);
            }

            bool success = (bool)sd["success"];

            BundlePurchaseEvent bpEvent = new BundlePurchaseEvent();
            bpEvent.success = success;
            bpEvent.newSoftValue = newSoftValue;
            bpEvent.newHardValue = newHardValue;
            bpEvent.playerCancel = false; //NO CANCEL ON RETRY
            EventManager.Send(bpEvent);
        }
    }

    public void VerifyPurchase(string bundle, string platform, string purchaseID) {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["platform"] = platform;
        parameters["bundle"] = bundle;
        parameters["purchaseID"] = purchaseID;

        // RegisterPreviousItemForRetry is passed as the failCB, so a transport failure or a server
        // error code queues the purchase for retry. It receives the body, or an empty string when
        // no response arrived.
        StartCoroutine(CreatePostRequest(parameters, "PurchaseVerificator", PurchaseVerified, BehaviourSingleton<Biller>.Instance.RegisterPreviousItemForRetry));
    }

    /// <summary>
    /// A missing bundle field is reported as "invalid". A reply with success false also registers
    /// the item for retry, with an empty string as the argument.
    /// </summary>
    void PurchaseVerified(string result) {
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else {
            Debug.Log("purchase: " + result);
            var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

            int newSoftValue = PlayerData.softCurrency;
            int newHardValue = PlayerData.hardCurrency;

            if (sd.ContainsKey("newSoftValue")) {
                newSoftValue = Convert.ToInt32(sd["newSoftValue"]);
            }

            if (sd.ContainsKey("newHardValue")) {
                newHardValue = Convert.ToInt32(sd["newHardValue"]);
            }

            bool success = (bool)sd["success"];

            string bundle = "invalid";

            if (sd.ContainsKey("bundle")) {
                bundle = (string)sd["bundle"];
            }

            BundlePurchaseEvent bpEvent = new BundlePurchaseEvent();
            bpEvent.success = success;
            bpEvent.newSoftValue = newSoftValue;
            bpEvent.newHardValue = newHardValue;
            bpEvent.bundle = bundle;
            bpEvent.playerCancel = false;
            EventManager.Send(bpEvent);

            if (!success) {
                BehaviourSingleton<Biller>.Instance.RegisterPreviousItemForRetry(string.Empty);
            }
        }
    }

    public void BuySlot() {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "BuySlot", SlotBought));
    }

    /// <summary>
    /// Uses the same delta pattern as ShipBought. Example: hard 100 before and newHardValue 40 give
    /// hardUsed 60.
    /// </summary>
    void SlotBought(string result) {
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else {
            Debug.Log(result);
            var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

            int currentSoft = PlayerData.softCurrency;
            int currentHard = PlayerData.hardCurrency;

            if (sd.ContainsKey("newSoftValue")) {
                currentSoft = Convert.ToInt32(sd["newSoftValue"]);
            }
            if (sd.ContainsKey("newHardValue")) {
                currentHard = Convert.ToInt32(sd["newHardValue"]);
            }

            int softUsed = PlayerData.softCurrency - currentSoft;
            int hardUsed = PlayerData.hardCurrency - currentHard;

            EventManager.Send(new ShipyardSlotPurchaseEvent { success = (bool)sd["success"], newHardValue = currentHard, newSoftValue = currentSoft, softUsed = softUsed, hardUsed = hardUsed });
        }
    }

    /// <summary>
    /// Sends both the slot index and the client's cost. ShipRepaired reports the server's new
    /// balances.
    /// </summary>
    public void InstantRepair(int i, int cost) {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["slot"] = i.ToString();
        parameters["price"] = cost.ToString();
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "InstantRepair", ShipRepaired));
    }

    void ShipRepaired(string result) {
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else {
            Debug.Log(result);
            var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

            int currentSoft = PlayerData.softCurrency;
            int currentHard = PlayerData.hardCurrency;

            if (sd.ContainsKey("newSoftValue")) {
                currentSoft = Convert.ToInt32(sd["newSoftValue"]);
            }
            if (sd.ContainsKey("newHardValue")) {
                currentHard = Convert.ToInt32(sd["newHardValue"]);
            }

            int softUsed = PlayerData.softCurrency - currentSoft;
            int hardUsed = PlayerData.hardCurrency - currentHard;

            EventManager.Send(new ShipRepairedEvent { success = (bool)sd["success"], newHardValue = currentHard, newSoftValue = currentSoft, softUsed = softUsed, hardUsed = hardUsed });
        }
    }

    /// <summary>
    /// Uploads the serialized achievements. The reply is only checked for an invalid session.
    /// </summary>
    internal void SaveAchievements(string data) {
        Debug.Log("Upload achievements " + data);
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["achievements"] = data;
        StartCoroutine(CreatePostRequest(parameters, "UploadAchievements", AchievementsSaved));
    }

    void AchievementsSaved(string data) {
        if (data.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        }
    }

    /// <summary>
    /// onError is passed as the failCB. It receives the body on a server error code, or the body or
    /// an empty string on transport failure.
    /// </summary>
    public void SellShip(int slot, OneParamCB onError) {
        var parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["slot"] = slot.ToString();
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "SellShip", ShipSold, onError));
    }

    /// <summary>
    /// Soft currency is reported unchanged. success is always true here, because server error codes
    /// never reach this callback. The ships are reloaded, as after a purchase.
    /// </summary>
    void ShipSold(string result) {
        if (result.Equals(INVALID_SESSION_CODE)) {
            InvalidSessionKey();
        } else {
            LoadShips();
            var sd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

            int currentSoft = PlayerData.softCurrency;
            int currentHard = PlayerData.hardCurrency;

            if (sd.ContainsKey("newHardValue")) {
                currentHard = Convert.ToInt32(sd["newHardValue"]);
            }

            EventManager.Send(new ShipSellEvent { success = true, newSoftValue = currentSoft, newHardValue = currentHard });
        }
    }

    /// <summary>
    /// Coroutine that posts the parameters as form fields to m_url/urlExtension and routes the
    /// reply. Each attempt allows 12 seconds to connect and 12 seconds in total. Only timeouts are
    /// retried, up to three attempts in all. Any other state that is not Finished shows the retry
    /// popup at once. Example: two timeouts followed by a Finished reply send three requests and
    /// call back once.
    /// </summary>
    IEnumerator CreatePostRequest(Dictionary<string, string> parameters, string urlExtension, OneParamCB callback, OneParamCB failCB = null) {
        // Recorded before sending so ReAttemptRequest can replay this call. failCB is not
        // recorded.
        m_previousAction = urlExtension;
        m_previousCB = callback;
        m_previousParams = parameters;

        Debug.Log("starting request " + urlExtension);

        bool requestCompleted = false;
        int attempts = 3;

        while (!requestCompleted && attempts > 0) {
            // Built again on every attempt from the same parameters.
            var request = new BestHTTP.HTTPRequest(new Uri(m_url + "/" + urlExtension), BestHTTP.HTTPMethods.Post);
            foreach (var kv in parameters) {
                request.AddField(kv.Key, kv.Value);
            }
            request.ConnectTimeout = TimeSpan.FromSeconds(12);
            request.Timeout = TimeSpan.FromSeconds(12);
            request.SetHeader("Content-Type", "text/plain; charset=utf-8");
            request.Send();

            // Yields until the request object reports that it is done, and only then is State
            // inspected.
            yield return StartCoroutine(request);

            Debug.Log(request.State);

            if (request.State == BestHTTP.HTTPRequestStates.Error) {
                Debug.Log("exception was :" + request.Exception);
            }

            // A Finished state only means an HTTP response arrived. ParseErrors then decides
            // whether the body is data for the callback or a server error code. If it is an error
            // code, only failCB runs. An opponent search's EMPTY_POOL_CODE goes to its callback.
            if (request.State == BestHTTP.HTTPRequestStates.Finished) {
                string response = request.Response.DataAsText;
                Debug.Log(response);
                requestCompleted = true;
                if ((urlExtension == "FindLeagueOpponent" && response.Equals(EMPTY_POOL_CODE)) || ParseErrors(response)) {
                    callback(response);
                } else if (failCB != null) {
                    failCB(response);
                }
                break;
            }

            // Example: attempts starts at 3, so the first timeout leaves 2 and loops. The third
            // timeout leaves 0 and falls through to the popup.
            bool timedOut = request.State == BestHTTP.HTTPRequestStates.TimedOut || request.State == BestHTTP.HTTPRequestStates.ConnectionTimedOut;
            if (timedOut) {
                attempts--;
                if (attempts > 0) {
                    continue;
                }
            }

            // Reached after the last timeout, or at once on any other failure state. The popup's
            // Retry button calls ReAttemptRequest, and failCB still runs immediately.
            if (!BehaviourSingleton<Doors>.Instance.IsOpen()) {
                BehaviourSingleton<Doors>.Instance.Open();
            }
            requestCompleted = true;
            BehaviourSingleton<PopupManager>.Instance.ShowWarningPopup("Server not reached", "Game server was not reached, retry?", "Retry", ReAttemptRequest);
            if (failCB != null) {
                // request.Response is null when no reply arrived, so failCB then gets an empty
                // string.
                failCB(request.Response != null ? request.Response.DataAsText : string.Empty);
            }
            break;
        }
    }

    /// <summary>
    /// Returns true when the body is data and false when it is a handled server error. A body that
    /// Convert.ToInt32 cannot parse throws and returns true; this covers JSON, "true", an empty
    /// string, or a number too large for int. A numeric body is treated as an error code.
    /// INVALID_NICK and NICK_TAKEN return true for NicknameCallback, and every other code shows a
    /// popup or starts a guest login, opens the doors and returns false.
    /// </summary>
    bool ParseErrors(string s) {
        try {
            int errorCode = Convert.ToInt32(s);
            Debug.Log("error " + errorCode);

            var popups = BehaviourSingleton<PopupManager>.Instance;
            switch (errorCode) {
                case ErrorCodeData.FACEBOOK_ACCOUNT_DOES_NOT_EXIST:
                    // A Facebook account unknown to the server falls back to a guest login,
                    // without a popup.
                    GuestLogin();
                    break;
                case ErrorCodeData.BATTLE_ALREADY_REGISTERED:
                    // Relogin and Reload buttons call Login, which restarts the whole login flow.
                    popups.ShowWarningPopup("Battle registered", "Your Battle has been succesfully registered. Due to connection break you must relogin.", "Relogin", Login);
                    break;
                case ErrorCodeData.CONFIG_IS_OUTDATED:
                    popups.ShowWarningPopup("Config update", "Must reload shipyard to proceed", "Reload", Login);
                    break;
                case ErrorCodeData.SESSION_NOT_FOUND_CODE:
                    popups.ShowWarningPopup("Session outdated", "Must reload shipyard to proceed", "Reload", Login);
                    break;
                case ErrorCodeData.INVALID_NICK:
                case ErrorCodeData.NICK_TAKEN:
                    return true;
                case ErrorCodeData.UNEXPECTED_SERVER_ERROR:
                    // Retry repeats the last started request through ReAttemptRequest.
                    popups.ShowWarningPopup("Unexpected error", "Game server has experienced unexpected error, retry?", "Retry", ReAttemptRequest);
                    break;
                case ErrorCodeData.MAINTENANCE:
                    popups.ShowWarningPopup("Maintenance", "Server is currently under maintenance, we will be back shortly!", "Retry", ReAttemptRequest);
                    break;
                case ErrorCodeData.FACEBOOK_TOKEN_NOT_VALID:
                    // No action is attached to the OK button.
                    popups.ShowWarningPopup("Facebook login failed", "It's possible facebook servers are down or your session has expired. Please try to reconnect with facebook in a moment", "OK", null);
                    break;
                // Unknown codes end up here and ask for a relogin; an opponent search's
                // EMPTY_POOL_CODE "2" never does, CreatePostRequest hands it to OpponentFound.
                default:
                    popups.ShowWarningPopup("Synch error", "Must reload shipyard to proceed", "Reload", Login);
                    break;
            }

            // The doors are opened for every code that returns false.
            if (!BehaviourSingleton<Doors>.Instance.IsOpen()) {
                BehaviourSingleton<Doors>.Instance.Open();
            }
            return false;
        } catch (Exception) {
            return true;
        }
    }

    /// <summary>
    /// Repeats whichever request CreatePostRequest started last, with the same parameters and
    /// callback but no failCB. If another request started after the one that failed, that later
    /// request is the one repeated.
    /// </summary>
    public void ReAttemptRequest() {
        Debug.Log("reattempt!");
        StartCoroutine(CreatePostRequest(m_previousParams, m_previousAction, m_previousCB));
    }

    public bool UseLocalEnemies {
        get { return m_useLocalEnemies; }
    }

    /// <summary>
    /// Returns the list object that SessionLoaded last assigned. A later login replaces it, so
    /// callers must read the property again to see the new list.
    /// </summary>
    public List<RetentionBattleData> retentionBattles {
        get { return m_retentionBattleList; }
    }

    public List<FriendData> friendData {
        get { return m_friendData; }
        set { m_friendData = value; }
    }

    public FFADataTorlevik ffaBattleResultData {
        get { return m_ffaBattleResultData; }
    }

    /// <summary>
    /// Deletes loginType so later logins default to guest. With a Facebook session, it logs out and
    /// ContinueFacebookLogout waits for the SDK before logging in as guest. Without one, it returns
    /// to IntroScene.
    /// </summary>
    internal void Logout() {
        PlayerPrefs.DeleteKey("loginType");
        if (Facebook.Unity.FB.IsLoggedIn) {
            Facebook.Unity.FB.LogOut();
            StartCoroutine(ContinueFacebookLogout());
        } else {
            BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("IntroScene");
        }
    }

    /// <summary>
    /// Checks once per frame until FB.IsLoggedIn turns false.
    /// </summary>
    IEnumerator ContinueFacebookLogout() {
        while (Facebook.Unity.FB.IsLoggedIn) {
            yield return null;
        }
        GuestLogin();
    }

    /// <summary>
    /// Shape of the EnterFFABattle reply. Json.NET fills the fields by matching JSON property
    /// names.
    /// </summary>
    public class FFADataTorlevik {
        public int xpReward;
        public int hardReward;
        public int ffaCD;
        public List<string> destroyedByPlayer;
        public List<FFAReplayTorlevik> replay;

        /// <summary>
        /// One entry of replay. FFAResultsIn reads the ships of the first entry only.
        /// </summary>
        public class FFAReplayTorlevik {
            public string nickname;
            public string target;
            public List<FFAShips> ships;
        }

        public class FFAShips {
            public bool commander;
            public bool alive;
            public string ship;
        }
    }

    /// <summary>
    /// Base for purchase-like results. It carries the new balances after the call and the amounts
    /// used, computed as old minus new, so a gain shows as a negative value. Example: hard 100
    /// rising to 130 gives hardUsed -30.
    /// </summary>
    public class PurchaseEvent : EventManager.IEvent {
        public int newSoftValue;
        public int newHardValue;
        public int softUsed;
        public int hardUsed;
        public bool success;
        public string reason;
    }

    public class ShipyardSlotPurchaseEvent : PurchaseEvent { }

    public class ShipRepairedEvent : PurchaseEvent { }

    public class TechPurchaseEvent : PurchaseEvent { }

    public class ShipPurchaseEvent : PurchaseEvent { }

    public class FFAShipPurchaseEvent : PurchaseEvent { }

    public class ShipUploadCompleteEvent : EventManager.IEvent { }

    public class TimersLoadedEvent : EventManager.IEvent { }

    public class ShipSellEvent : PurchaseEvent { }

    /// <summary>
    /// bundle is "invalid" when the server omits it. Both server callbacks shown set playerCancel
    /// to false.
    /// </summary>
    public class BundlePurchaseEvent : PurchaseEvent {
        public string bundle;
        public bool playerCancel;
    }

    /// <summary>
    /// rerollPrice is 0 for local opponents and whenever the server omits nextRerollPrice.
    /// </summary>
    public class EnemyShipLoaded : EventManager.IEvent {
        public string enemyJSON;
        public int rerollPrice;
    }

    public class ShipsLoadedEvent : EventManager.IEvent {
        public string[] ships;
    }

    public class InvalidSessionEvent : EventManager.IEvent { }

    public class UnlockedTechsLoaded : EventManager.IEvent {
        public List<string> unlockList;
    }

    public class LeaderboardLoadedEvent : EventManager.IEvent {
        public List<PlayerData.LeaderBoardItem> leaderboard;
    }

    /// <summary>
    /// error marks an empty reply and cheater marks a flagged replay. In both cases the gain fields
    /// stay at their defaults.
    /// </summary>
    public class BattleRewardEvent : EventManager.IEvent {
        public bool error;
        public bool cheater;
        public int softGain;
        public int hardGain;
        public long experienceGain;
        public int rating;
        public int enemyRating;
        public bool canSellShip;
        public int shipSellHardReward;
        public bool shipEmptied;
        public int hardFromEmptying;
    }

    /// <summary>
    /// success false covers both SDK errors and a login dialog that ended without a session.
    /// </summary>
    public class FBLoginEvent : EventManager.IEvent {
        public bool success;
    }
}
