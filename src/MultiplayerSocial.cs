/*
 * Links the game's local save data (held by SecurePrefs) to a cloud account on Firebase Realtime
 * Database, Authentication and Storage, and serves player search, battle replays and a read-only
 * view of other players' saves. Start makes sure Firebase dependencies are available, then
 * firebaseConnected subscribes to server-driven values and, when a uid was stored earlier, logs in
 * silently. Anonymous login runs login, startLogin, then loadNickName, or goes through the nick
 * screen and createPlayer. Play Games login runs loginPlay, then loginUser. A completed login sets
 * auth and calls load, which arms the periodic upload in Update. setUser and startViewUser
 * download a stored save and load it back into SecurePrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using Firebase.Storage;
using UnityEngine.Networking;
using Firebase.Auth;
using Firebase.Database;
using System.Threading.Tasks;

/// <summary>
/// Scene singleton. Async Firebase continuations and the blocking REST helpers share the flags
/// declared below.
/// </summary>
public class MultiplayerSocial : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened component is the one other code reaches.
    /// </summary>
    public static MultiplayerSocial instance;

    //---	PUBLIC		------------------------------------
    //PUBLIC
    public GameObject nickScreen;
    public GameObject playersScreen;

    /// <summary>
    /// Not serialized by Unity. It stays null until the first Config snapshot arrives, and each
    /// later change replaces it whole.
    /// </summary>
    [NonSerialized]
    public SocialConfig config;

    /// <summary>
    /// Set only by load, after authentication. save refuses to upload until it is true.
    /// </summary>
    private bool loaded = false;
    /// <summary>
    /// Guards against overlapping login attempts. While it is true, login and loginPlay report
    /// false to any new caller at once.
    /// </summary>
    private bool loading = false;
    private bool loadingView = false;
    private bool startMsg = false;
    /// <summary>
    /// True once a user record has been read. After that, login and loginPlay report success
    /// without contacting Firebase.
    /// </summary>
    private bool auth = false;
    /// <summary>
    /// Copied from the latest login call, so the async continuations know whether they must hide
    /// the loading screen.
    /// </summary>
    private bool showLoading = false;
    private PlayerInfo user;
    /// <summary>
    /// Non-null means the app is showing another player's save. Awake rebuilds it from the prefs
    /// that startViewUser writes.
    /// </summary>
    private PlayerInfo viewUser;
    private List<CacheItem> cache;
    /// <summary>
    /// Callback of the most recent login call. Each new call overwrites it, so only the latest
    /// caller hears the outcome.
    /// </summary>
    private Action<bool> loginAction;

    /// <summary>
    /// Highest battle version allowed by the server. It is 0 until the first snapshot, so
    /// isMaxVersion is then true for any non-negative version.
    /// </summary>
    private int maxVersion = 0;
    private bool enableWorldReplay = false;

    /// <summary>
    /// Seconds between automatic uploads while logged in.
    /// </summary>
    public float autoSaveDelay = 60f;
    public int version = 1;
    /// <summary>
    /// Infinity keeps Update's elapsed-time test false (for example, 100 - Infinity is never above
    /// 60), so no auto-save runs until load backdates this value.
    /// </summary>
    private float lastSave = Mathf.Infinity;

    /// <summary>
    /// Account key used under Users and persisted in SecurePrefs under "uid". Empty means this
    /// device has no account.
    /// </summary>
    private string uid;
    // The one watcher of this device's account; static, so that a reloaded scene replaces it.
    private static DatabaseReference deviceRef;
    /// <summary>
    /// Kept next to deviceRef so that the same delegate instance can be unsubscribed later.
    /// </summary>
    private static EventHandler<ValueChangedEventArgs> deviceChanged;

    private StorageReference dataRef;
    private StorageReference mapRef;

    private string lastUID;

    /// <summary>
    /// Serializes startViewUser and stopViewUser so that only one SecurePrefs reload runs at a
    /// time. It is cleared in the posload callback or when a download fails.
    /// </summary>
    private bool loadingUser = false;

    //------------------------------------------------------
    private void Awake()
    {
        instance = this;
        // A non-zero "vu" flag means startViewUser switched to another player's data before the
        // reload. View mode is restored from the stored name, uid and data source.
        if (SecurePrefs.instance.getInt("vu", 0, false) != 0)
        {
            viewUser = new PlayerInfo
            {
                name = SecurePrefs.instance.getString("vu.n=", string.Empty, false),
                uid = SecurePrefs.instance.getString("vu.i=", string.Empty, false),
                data_src = SecurePrefs.instance.getString("vu.d=", string.Empty, false)
            };
            print("View User " + viewUser.name);
        }
    }

    private void Start()
    {
        // If the dependency check fails, a fix is attempted asynchronously. firebaseConnected runs
        // only when that fix succeeds; a failed or cancelled fix leaves no listeners and no silent
        // login.
        Firebase.DependencyStatus dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
        if (dependencyStatus != Firebase.DependencyStatus.Available)
        {
            print("Social: Firebase try resolve dependencies");
            Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
            {
                if (task.IsCanceled || task.IsFaulted)
                {

                }
                else
                {
                    firebaseConnected();
                }
            });
        }
        else
        {
            firebaseConnected();
        }
    }

    private void firebaseConnected()
    {
        // The Remote Config fetch is started but not awaited.
        RemoteConfig.instance.FetchDataAsync();

        // Each subscription has its own try, so one failure does not stop the others from
        // registering.
        try
        {
            // ValueChanged fires once with the current value and then again on every change. Each
            // firing rebuilds config.
            FirebaseDatabase.DefaultInstance.RootReference.Child("Config").ValueChanged += delegate (object sender, ValueChangedEventArgs args)
            {
                print("Config changed");
                if (args.Snapshot != null && args.DatabaseError == null)
                {
                    config = new SocialConfig();
                    // Realtime Database returns integers as long, hence the double cast. A missing
                    // child gives 999.
                    config.pvpFilter = args.Snapshot.HasChild("PvP_filter") ? (int)(long)args.Snapshot.Child("PvP_filter").Value : 999;
                    print("PvP Filter: " + config.pvpFilter);
                }
            };
        }
        catch (Exception e)
        {
            print(e.ToString());
        }

        try
        {
            // A null value keeps the previous maxVersion instead of resetting it.
            FirebaseDatabase.DefaultInstance.RootReference.Child("MaxBattleVersion").ValueChanged += delegate (object sender, ValueChangedEventArgs args)
            {
                print("MaxBattleVersion changed");
                if (args.Snapshot != null && args.DatabaseError == null && args.Snapshot.Value != null)
                {
                    maxVersion = (int)(long)args.Snapshot.Value;
                    print("max Version: " + maxVersion);
                }
            };
        }
        catch (Exception e)
        {
            print(e.ToString());
        }

        try
        {
            // Every write to LastBattle, including writes made by sendLastBattle on any client, is
            // handed to the arena if one exists in the scene.
            FirebaseDatabase.DefaultInstance.RootReference.Child("LastBattle").ValueChanged += delegate (object sender, ValueChangedEventArgs args)
            {
                print("LastBattle changed");
                if (args.Snapshot != null && args.DatabaseError == null && PVPArena.instance != null)
                {
                    // When Replay is missing, an empty string is decoded, so the arena receives a
                    // replay built from an empty byte array.
                    PVPArena.instance.playerDeath((bool)args.Snapshot.Child("IsEvent").Value, (string)args.Snapshot.Child("Player2").Value, BattleReplay.deserialize(System.Convert.FromBase64String(args.Snapshot.HasChild("Replay") ? (string)args.Snapshot.Child("Replay").Value : string.Empty)));
                }
            };
        }
        catch (Exception e)
        {
            print(e.ToString());
        }

        try
        {
            // Server switch that sendRecordBattle checks before uploading anything.
            FirebaseDatabase.DefaultInstance.RootReference.Child("BattleRecord").Child("Enable").ValueChanged += delegate (object sender, ValueChangedEventArgs args)
            {
                print("BattleRecord changed");
                if (args.Snapshot != null && args.DatabaseError == null && args.Snapshot.Value != null)
                {
                    enableWorldReplay = (bool)args.Snapshot.Value;
                }
            };
        }
        catch (Exception e)
        {
            print(e.ToString());
        }

        // In view mode no uid is loaded and no login runs, so the viewed data is never tied to
        // this device's account.
        if (!isView())
        {
            // setUID also attaches the device watcher for the restored account.
            setUID(SecurePrefs.instance.getString("uid", string.Empty, true));
            if (!string.IsNullOrEmpty(this.uid))
            {
                // Silent login: there is no callback and no loading screen.
                login(null, false);
            }
            print("uid: " + this.uid);
        }
    }

    private void Update()
    {
        if (isView())
        {
            return;
        }

        // load sets lastSave to now minus autoSaveDelay, so the first save happens on the next
        // frame and then every autoSaveDelay seconds. The timer resets even when save returns
        // early.
        if (Time.unscaledTime - lastSave > autoSaveDelay)
        {
            save();
            lastSave = Time.unscaledTime;
        }
    }

    /// <summary>
    /// Persists the account key and moves the device watcher onto that account. Every account
    /// switch goes through here.
    /// </summary>
    private void setUID(string uid)
    {
        this.uid = uid;
        SecurePrefs.instance.set("uid", uid, true);
        if (deviceRef != null)
        {
            // Unsubscribes the previous account's handler first, so at most one device watcher is
            // ever active. An empty uid leaves no watcher.
            deviceRef.ValueChanged -= deviceChanged;
        }
        if (!string.IsNullOrEmpty(uid))
        {
            try
            {
                //watch user data. if other device is logged
                //remove actual data
                print("User is login in another device, remove actual data");
                // Users/<uid>/device holds the device id that last claimed this account.
                deviceRef = FirebaseDatabase.DefaultInstance.RootReference.Child("Users").Child(uid).Child("device");
                deviceChanged = delegate (object sender, ValueChangedEventArgs args)
                {
                    print("Device changed");
                    if (args.Snapshot != null && args.DatabaseError == null && args.Snapshot.Value != null)
                    {
                        string device = (string)args.Snapshot.Value;
                        print("device: " + SystemInfo.deviceUniqueIdentifier + " = " + device);
                        // When another device id is written, the player is told, and on closing
                        // the message SecurePrefs is reloaded from an empty byte array, dropping
                        // this device's local data.
                        if (!string.IsNullOrEmpty(device) && SystemInfo.deviceUniqueIdentifier != device)
                        {
                            MsgManager.show(TextLang.get("device_login_invalid"), MsgMode.Msg, null, b => {
                                    SecurePrefs.instance.preload(new byte[0],true);
                                    SecurePrefs.instance.posload();
                            });
                        }
                    }
                };
                deviceRef.ValueChanged += deviceChanged;
            }
            catch (Exception e)
            {
                print(e.ToString());
            }
            
        }
    }

    private string getUID()
    {
        return uid;
    }

    /// <summary>
    /// Shareable code derived from the lower-cased nickname. It is empty before a user is loaded.
    /// </summary>
    public string getCode()
    {
        if (this.user == null)
        {
            return string.Empty;
        }
        return getCodeFromName(this.user.lowName);
    }

    /// <summary>
    /// Turns a code back into a lower-cased nickname, finds that account through the REST query,
    /// claims it for this device and downloads its save. Returns true once the writes have started,
    /// before the data arrives.
    /// </summary>
    public bool reddemCode(string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            return false;
        }

        string name = getNameFromCode(code);
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }


        print("code: " + code + " low_name: " + name);
        // JsonConvert.ToString wraps the name in JSON quotes, because the equalTo parameter takes
        // a JSON value; the result is then URL-escaped. This call blocks until the response
        // arrives, and a null result means the request failed.
        UnityWebRequest www = requestGet("Users/.json?orderBy=\"low_name\"&equalTo=" + Uri.EscapeDataString(JsonConvert.ToString(name)));
        if (www != null)
        {
            JToken dataObject = (JToken)JsonConvert.DeserializeObject(www.downloadHandler.text);

            // No match comes back as an empty object.
            if (!dataObject.HasValues)
            {
                return false;
            }

            PlayerInfo info = new PlayerInfo();
            // If several records share the name, the last one listed wins.
            foreach (JProperty jobj in dataObject)
            {
                info = new PlayerInfo
                {
                    uid = jobj.Name,
                    name = jobj.Value["name"].ToString(),
                    data_src = jobj.Value["data_src"].ToString(),
                    relevance = jobj.Value["relevance"] == null ? 0 : (int)jobj.Value["relevance"],
                    date = jobj.Value["date"] == null ? 0 : (int)jobj.Value["date"]
                };
            }
            print("uid: " + info.uid + " name: " + info.name);
            
            this.user = info;
            // The device is claimed before the save, so the watcher on the other device sees a
            // different id and drops its data.
            this.user.device = SystemInfo.deviceUniqueIdentifier;
            // ContinueWith runs whether or not the writes succeed. The account switch and download
            // follow either way.
            Task.WhenAll(saveUser(this.user)).ContinueWith(task =>
            {
                setUID(info.uid);
                setUser(info);
            });
            return true;
        }

        return false;
    }

    private string getCodeFromName(string name)
    {
        // packString output, read as ASCII bytes and Base64-encoded. getNameFromCode applies the
        // reverse steps.
        return Convert.ToBase64String(Encoding.ASCII.GetBytes(SecurePrefs.packString(name)));
    }

    private string getNameFromCode(string code)
    {
        string name = string.Empty;
        try
        {
            // Malformed Base64 or an unpack failure is swallowed, and an empty name is returned;
            // reddemCode treats that as an invalid code.
            name = SecurePrefs.unpackString(Encoding.ASCII.GetString(Convert.FromBase64String(code)));
        }
        catch (Exception)
        {

        }
        return name;
    }

    /// <summary>
    /// Play Games sign-in path. It reports false while another login is running and true if already
    /// authenticated.
    /// </summary>
    public void loginPlay(Action<bool> action = null, bool showLoading = true)
    {
        if (loading)
        {
            if (action != null)
                action(false);
            return;
        }

        if (this.auth)
        {
            if (action != null)
                action(true);
            return;
        }


        loading = true;
        loginAction = action;

        this.showLoading = showLoading;
        if (showLoading)
        {
            LoadingManager.instance.show(15);
        }

        var auth = FirebaseAuth.DefaultInstance;
        // An existing Firebase session is reused. Otherwise the session is signed out and a Play
        // Games auth code is requested, then exchanged for a Firebase credential.
        if (auth.CurrentUser != null)
        {
            print("Already login");
            loginUser(auth.CurrentUser);
        }
        else
        {
            print("Not login, start login");
            auth.SignOut();
            SocialController.instance.getAuthCode(authCode =>
            {
                // A null code means platform sign-in produced nothing. The guard, the loading
                // screen and the callback are released here.
                if (authCode == null)
                {
                    loading = false;
                    if (showLoading)
                    {
                        LoadingManager.instance.hide();
                    }
                    if (action != null)
                    {
                        action(false);
                    }
                    return;
                }

                var credential =
                    Firebase.Auth.PlayGamesAuthProvider.GetCredential(authCode);

                auth.SignInWithCredentialAsync(credential).ContinueWith(task =>
                {
                    if (task.IsFaulted || task.IsCanceled)
                    {
                        print(task.Exception.ToString());
                        loading = false;

                        if (showLoading)
                        {
                            LoadingManager.instance.hide();
                        }
                        if (action != null)
                        {
                            action(false);
                        }
                    }
                    else
                    {
                        FirebaseUser newUser = task.Result;
                        loginUser(newUser);
                    }
                });
            });
        }
    }

    /// <summary>
    /// Reads Users/&lt;Firebase user id&gt; and builds the profile. Each field present in the
    /// record is used; otherwise a default is taken: display name, a fresh push key for data_src,
    /// this device, and today's day number.
    /// </summary>
    private void loginUser(FirebaseUser newUser)
    {
        var auth = FirebaseAuth.DefaultInstance;
        Debug.LogFormat("User signed in successfully: {0} ({1})",
            newUser.DisplayName, newUser.UserId);

        print("Get User data");
        //get data

        DatabaseReference dbRef = FirebaseDatabase.DefaultInstance.RootReference.Child("Users");
        dbRef.Child(newUser.UserId).GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted || task.IsCanceled) {
                if (task.IsFaulted)
                {
                    print("IsFaulted: " + task.Exception.ToString());
                }
                else
                {
                    print("IsCanceled");
                }
                auth.SignOut();
                loading = false;

                if (showLoading)
                {
                    LoadingManager.instance.hide();
                }

                if (loginAction != null)
                {
                    loginAction(false);
                }
            }
            else
            {
                // date counts days since DateTime.MinValue; for example, 2 January of year 1 gives
                // 1. relevance is always recomputed from the current ship rather than read back.
                PlayerInfo user = new PlayerInfo()
                {
                    uid = newUser.UserId,
                    name = (task.Result != null && task.Result.HasChild("name") ) ? (string)task.Result.Child("name").Value : newUser.DisplayName,
                    lowName = (task.Result != null && task.Result.HasChild("low_name")) ? (string)task.Result.Child("low_name").Value : newUser.DisplayName.ToLower(),
                    data_src = (task.Result != null && task.Result.HasChild("data_src")) ? (string)task.Result.Child("data_src").Value : FirebaseDatabase.DefaultInstance.RootReference.Child("UsersData").Push().Key,
                    device = ( task.Result!=null&& task.Result.HasChild("device")) ? (string)task.Result.Child("device").Value : SystemInfo.deviceUniqueIdentifier,
                    relevance = Spaceships.instance.get() != null ? Spaceships.instance.get().calcAward() : 0L,
					date = (task.Result != null && task.Result.HasChild("date")) ? (long)task.Result.Child("date").Value : DateTime.Now.Subtract(DateTime.MinValue).Days
                };

                string deviceId = user.device;

                print("Player: " + user.name + ", " + user.uid);

                // The stored record belongs to a different device. Confirming takes over the
                // account: it sets uid, writes this device id, then downloads the cloud save,
                // which replaces local data.
                if (SystemInfo.deviceUniqueIdentifier != deviceId)
                {
                    print("User login in new device, get user data");
                    // chang user
                    if (showLoading)
                    {
                        LoadingManager.instance.hide();
                    }
					MsgManager.show(TextLang.get("device_login_ask"),MsgMode.Msg,null,b => {
                        // overwrite
                        SecurePrefs.instance.set("login_multiplayer",1,false);
                        setUID(user.uid);
                        user.device = SystemInfo.deviceUniqueIdentifier;
                        Task.WhenAll(saveUser(user)).ContinueWith(loadTask => {
                            setUser(user);
                        });
                    });
                }
                else
                {
                    this.auth = true;
                    this.user = user;

                    lastUID = SocialController.instance.getUID();

                    SecurePrefs.instance.set("login_multiplayer", 1, false);

                    // This device previously held a different account, so it switches and
                    // downloads the new account's cloud save instead of keeping local progress.
                    if (!string.IsNullOrEmpty(this.uid) && user.uid != this.uid)
                    {
                        print("User login another account, same device");
                        
                        setUID(user.uid);
                        setUser(user);
                    }
                    else
                    {
                        // Same account as before: local data is kept, and load arms the autosave.
                        print("User normal login");
                        setUID(user.uid);
                        load();
                        loading = false;

                        if (showLoading)
                        {
                            LoadingManager.instance.hide();
                        }

                        if (loginAction != null)
                        {
                            loginAction(true);
                        }
                    }
                }
            }
        });
    }

    public void loginAndShowScreen()
    {
        this.login((bool success) =>
        {
            if (success)
            {
                MenuManager.instance.goPlayersMenu();
            }
        });
    }

    /// <summary>
    /// Anonymous login path. Its outcome reaches loginAction once nickname loading finishes or
    /// fails.
    /// </summary>
    public void login(Action<bool> action = null, bool showLoading = true)
    {
        if (loading)
        {
            if (action != null)
            {
                action(false);
            }
            return;
        }

        this.showLoading = showLoading;

        loginAction = action;

        // Already authenticated: success is reported at once, with no network work.
        if (!auth)
        {
            print("Social: start login social");
            loading = true;
            if (showLoading)
            {
                LoadingManager.instance.show(15f);
            }

            Firebase.DependencyStatus dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
            if (dependencyStatus != Firebase.DependencyStatus.Available)
            {
                print("Social: Firebase try resolve dependencies");
                Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
                {
                    if (task.IsCanceled || task.IsFaulted)
                    {
                        if (showLoading)
                        {
                            LoadingManager.instance.hide();
                        }
                        if (loginAction != null)
                        {
                            loginAction(false);
                        }
                        MsgManager.showError(TextLang.get("login_failed"));
                        loading = false;
                    }
                    else
                    {
                        startLogin();
                    }
                });
            }
            else
            {
                startLogin();
            }
        }
        else
        {
            if (loginAction != null)
            {
                loginAction(true);
            }
        }
    }

    private void startLogin()
    {
        // The Firebase session is only needed for database access. The account key is the separate
        // uid field, which getUID returns.
        if (FirebaseAuth.DefaultInstance.CurrentUser == null)
        {
            FirebaseAuth.DefaultInstance.SignInAnonymouslyAsync().ContinueWith(task =>
            {
                if (task.IsFaulted || task.IsCanceled)
                {
                    print(task.Exception.ToString());
                    if (showLoading)
                    {
                        LoadingManager.instance.hide();
                    }
                    if (loginAction != null)
                    {
                        loginAction(false);
                    }
                    MsgManager.showError(TextLang.get("login_failed"));
                    loading = false;
                }
                else
                {
                    print("Social: authenticated " + getUID());
                    loadNickName();
                }
            });
        }
        else
        {
            print("Social: authenticated before " + getUID());
            loadNickName();
        }
    }

    private void loadNickName()
    {
        // No stored account on this device, so the player must create a nickname first.
        if (string.IsNullOrEmpty(uid))
        {
            startCreateNick();
        }
        else
        {
            DatabaseReference dbRef = FirebaseDatabase.DefaultInstance.RootReference.Child("Users");
            // Reads the profile under the stored uid. The loading screen is hidden before any
            // branch, and loading is cleared after all of them.
            dbRef.Child(getUID()).GetValueAsync().ContinueWith(task =>
            {
                if (showLoading)
                {
                    LoadingManager.instance.hide();
                }
                if (task.IsFaulted || task.IsCanceled)
                {
                    print(task.Exception.ToString());
                    MsgManager.showError(TextLang.get("login_failed"));
                }
                else if (task.Result == null || task.Result.ChildrenCount == 0 || !task.Result.HasChild("name"))
                {
                    startCreateNick();
                }
                else
                {
                    print("Social: Login complete!");
                    this.user = new PlayerInfo()
                    {
                        uid = task.Result.Key,
                        name = !task.Result.HasChild("name") ? string.Empty : (string)task.Result.Child("name").Value,
                        lowName = !task.Result.HasChild("low_name") ? string.Empty : (string)task.Result.Child("low_name").Value,
                        data_src = !task.Result.HasChild("data_src") ? FirebaseDatabase.DefaultInstance.RootReference.Child("UsersData").Push().Key : (string)task.Result.Child("data_src").Value,
                        device = ( !task.Result.HasChild("device")) ? string.Empty : (string)task.Result.Child("device").Value,
                        relevance = Spaceships.instance.get()!=null ? Spaceships.instance.get().calcAward() : 0L,
						date = ( !task.Result.HasChild("date")) ? DateTime.Now.Subtract(DateTime.MinValue).Days : (long)task.Result.Child("date").Value
                    };

                    print("User Relevance: " + this.user.relevance);
                    this.auth = true;
                    load();

                    if (loginAction != null)
                    {
                        loginAction(true);
                    }
                }
                loading = false;
            });
        }
    }

    /// <summary>
    /// loading stays true through the nick screen until createPlayer leads back to loadNickName or
    /// cancelCreate clears it.
    /// </summary>
    private void startCreateNick()
    {
        if (showLoading)
        {
            LoadingManager.instance.hide();
        }
        MsgManager.show(TextLang.get("social_desc"), MsgMode.Msg, null, yes =>
        {
            nickScreen.SetActive(true);
        });
    }

    public void createPlayer(string name)
    {
        // A new push key under Users becomes the account key. It is stored before the record is
        // written, so loadNickName can read the record back.
        setUID(FirebaseDatabase.DefaultInstance.RootReference.Child("Users").Push().Key);

        PlayerInfo info = new PlayerInfo()
        {
            name = name,
            data_src = FirebaseDatabase.DefaultInstance.RootReference.Child("UsersData").Push().Key,
            uid = uid,
            device = SystemInfo.deviceUniqueIdentifier
        };

        // Once all writes finish, successful or not, loadNickName reads the record back and
        // completes login.
        Task.WhenAll(saveUser(info)).ContinueWith(task =>
        {
            loadNickName();
        });
    }

	/// <summary>
	/// Starts seven independent writes and returns their tasks so that callers can wait for all of
	/// them. low_name is derived from name so that code lookup and search match case-insensitively.
	/// </summary>
	public Task[] saveUser(PlayerInfo info){
        DatabaseReference dbRef = FirebaseDatabase.DefaultInstance.RootReference.Child("Users").Child(info.uid);
        return new Task[] {
            dbRef.Child("name").SetValueAsync(info.name),
            dbRef.Child("low_name").SetValueAsync(info.name.ToLower()),
            dbRef.Child("data_src").SetValueAsync(info.data_src),
            dbRef.Child("device").SetValueAsync(info.device),
            dbRef.Child("relevance").SetValueAsync(info.relevance),
            dbRef.Child("stars").SetValueAsync(info.getStars()),
            dbRef.Child("date").SetValueAsync(info.date)
        };
	}

    /// <summary>
    /// Called when nickname creation is abandoned. It releases the login guard and reports failure.
    /// </summary>
    public void cancelCreate()
    {
        loading = false;
        if (loginAction != null)
        {
            loginAction(false);
        }
    }

    /// <summary>
    /// Synchronous GET against the database REST endpoint, with a 10-second timeout. It returns
    /// null on an HTTP or network error. A token, when given, is appended with "&amp;", so location
    /// must already contain a query string.
    /// </summary>
    private UnityWebRequest requestGet(string location, string tk = "")
    {
        string REQUEST_STRING = "https://game-realtime-db.example/" + location;
        if (tk != string.Empty)
        {
            REQUEST_STRING += "&auth=" + tk;
        }
        print(REQUEST_STRING);
        UnityWebRequest www = UnityWebRequest.Get(REQUEST_STRING);
        www.timeout = 10;
        www.SendWebRequest();

        // Spins until the request completes, blocking the calling thread for up to the timeout.
        while (!www.isDone)
        {
            if (www.isHttpError || www.isNetworkError)
            {
                break;
            }
        }
        if (www.isHttpError || www.isNetworkError)
        {
            print(www.error);
            return null;
        }
        return www;
    }

    private WWW requestGet2(string location)
    {
        string REQUEST_STRING = "https://game-realtime-db.example/" + location;
        WWW www = new WWW(REQUEST_STRING);

        while (www.MoveNext())
        {
        }
        print(www.error);
        return www;
    }

    /// <summary>
    /// Parses the JSON response at location. Returns null when the request failed.
    /// </summary>
    public JToken getData(string location)
    {
        UnityWebRequest www = requestGet(location);
        if (www != null)
        {
            print(www.downloadHandler.text);
            return (JToken)JsonConvert.DeserializeObject(www.downloadHandler.text);
        }
        return null;
    }

    /// <summary>
    /// Example: with maxVersion 2 and version 1 this returns false.
    /// </summary>
    public bool isMaxVersion()
    {
        return (maxVersion <= version);
    }

    /// <summary>
    /// Uploads a replay under a new push key, only when the server switch allows it. The five field
    /// writes are separate and not atomic.
    /// </summary>
    public void sendRecordBattle(BattleReplay record)
    {
        if (record == null || !enableWorldReplay)
        {
            return;
        }
        byte[] content = record.serialize();
        DatabaseReference dbRef = FirebaseDatabase.DefaultInstance.RootReference.Child("BattleRecord").Push();

        dbRef.Child("data").SetValueAsync(Convert.ToBase64String(content, 0, content.Length));
        // day is the day number that getBattleRecords orders by. date keeps the full timestamp and
        // is read back with DateTime.FromBinary.
        dbRef.Child("day").SetValueAsync(DateTime.Now.Subtract(DateTime.MinValue).Days);
        dbRef.Child("date").SetValueAsync(DateTime.Now.ToBinary());
        dbRef.Child("version").SetValueAsync(version);
        dbRef.Child("duration").SetValueAsync(Mathf.FloorToInt(record.getDuration()));
    }

    public List<RecordInfo> getBattleRecords()
    {
        List<RecordInfo> records = new List<RecordInfo>();
        // Blocking fetch of the 100 records with the highest day values.
        UnityWebRequest www = requestGet("BattleRecord/.json?orderBy=\"day\"&limitToLast=100");
        if (www != null)
        {
            print(www.downloadHandler.text);
            JToken dataObject = (JToken)JsonConvert.DeserializeObject(www.downloadHandler.text);

            foreach (JProperty jobj in dataObject)
            {
                try
                {
                    // Records from a newer version than this build are skipped. An entry with a
                    // missing or malformed field throws, and the catch skips it.
                    if (version >= (long)jobj.Value["version"])
                    {
                        records.Add(new RecordInfo
                        {
                            date = DateTime.FromBinary((long)jobj.Value["date"]),
                            data = Convert.FromBase64String(jobj.Value["data"].ToString()),
                            duration = (int)(long)jobj.Value["duration"]
                        });
                        print("Read: " + Convert.FromBase64String(jobj.Value["data"].ToString()).Length);
                    }

                }
                catch (Exception e)
                {
                    print(e.Message);
                }
            }

            // The parameters are swapped to (b, a), so the order is longest duration first; for
            // example, durations 30 and 90 sort as 90, 30.
            records.Sort((b, a) => Mathf.FloorToInt(a.duration - b.duration));
        }


        return records;
    }

    /// <summary>
    /// Overwrites LastBattle whatever it held before. Every client's LastBattle listener then
    /// replays it.
    /// </summary>
    public void sendLastBattle(bool isEvent, string player, string player2, BattleReplay replay)
    {
        DatabaseReference dbRef = FirebaseDatabase.DefaultInstance.RootReference.Child("LastBattle");
        dbRef.RunTransaction(mutableData =>
        {

            mutableData.Child("Player2").Value = player2;
            mutableData.Child("IsEvent").Value = isEvent;

            // Serialization runs inside the transaction function, which Firebase may run more than
            // once if another write races it.
            byte[] content = replay.serialize();
            mutableData.Child("Replay").Value = Convert.ToBase64String(content, 0, content.Length);

            return TransactionResult.Success(mutableData);
        }).ContinueWith(task =>
        {
            if (task.Exception != null)
            {
                print(task.Exception.ToString());
            }
            else if (task.IsCompleted)
            {
                print("Transaction Completed");
            }
        });
    }

    /// <summary>
    /// True when a record with this lower-cased name exists. A failed request also returns true, so
    /// a name that cannot be checked is treated as taken.
    /// </summary>
    public bool hasNickName(string name)
    {
        UnityWebRequest www = requestGet("Users/.json?orderBy=\"low_name\"&equalTo=" + Uri.EscapeDataString(JsonConvert.ToString(name.ToLower())));
        if (www != null)
        {
            JToken dataObject = (JToken)JsonConvert.DeserializeObject(www.downloadHandler.text);
            print(dataObject.HasValues);

            return dataObject.HasValues;
        }
        return true;
    }

    /// <summary>
    /// Blocking search that refills players and then invokes action. sortMode 0 is a name-prefix
    /// search, 1 lists the latest 100 by date, and 2 lists the top 25 by stars.
    /// </summary>
    public Task SearchPlayer(string name, List<PlayerInfo> players, Action action = null, int sortMode = 0)
    {
        

        if (sortMode == 0)
        {
            // The three-character minimum applies only to the prefix search.
            if (name == string.Empty || name.Length < 3)
            {
                return null;
            }
        }

        // The end bound appends a very high code point, so every low_name starting with the prefix
        // falls inside the range.
        string url = "Users/.json?orderBy=\"low_name\"&startAt=" + Uri.EscapeDataString(JsonConvert.ToString(name.ToLower())) + "&endAt=" + Uri.EscapeDataString(JsonConvert.ToString(name.ToLower() + "\uf8ff")) + "&limitToFirst=100";

        if (sortMode == 2)
        {
            url = "Users/.json?orderBy=\"stars\"&startAt=1&limitToLast=25";
        }
        else
        if (sortMode == 1)
        {
            url = "Users/.json?orderBy=\"date\"&limitToLast=100";
        }

        UnityWebRequest www = requestGet(url);
        if (www != null)
        {
            string text = www.downloadHandler.text;

            //fill list
            players.Clear();
            JToken dataObject = (JToken)JsonConvert.DeserializeObject(text);

            foreach (JProperty jobj in dataObject)
            {
                PlayerInfo info = new PlayerInfo
                {
                    uid = jobj.Name,
                    name = jobj.Value["name"].ToString(),
                    data_src = jobj.Value["data_src"].ToString(),
                    relevance = jobj.Value["relevance"] == null ? 0 : (int)jobj.Value["relevance"],
                    date = jobj.Value["date"] == null ? 0 : (int)jobj.Value["date"]
                };

                // The date listing drops players whose relevance is 0.
                if (sortMode==1  && info.relevance == 0)
                {
                    continue;
                }
                players.Add(info);
            }
            if (sortMode == 2)
            {
                // Star differences are scaled by 100 before flooring, so a 0.5-star gap still
                // counts as 50. A gap below 0.01 counts as equal.
                players.Sort((b, a) => Mathf.FloorToInt((a.getStars() - b.getStars()) * 100));
            }
            else
            if (sortMode == 1)
            {
                players.Sort((b, a) => (int)(a.relevance - b.relevance));
            }
        }

        if (action != null)
        {
            action();
        }
        return null;
    }

    /// <summary>
    /// Downloads the account's data.dat, up to 1048576 * 100 = 104,857,600 bytes, and loads it into
    /// SecurePrefs in place of local data. A failed or empty download only logs, and local data
    /// stays.
    /// </summary>
    public void setUser(PlayerInfo info)
    {
        print("Social: Set user " + info.name);

        StorageReference storage = FirebaseStorage.DefaultInstance.RootReference;
        StorageReference dataRef = storage.Child("UsersData").Child(info.data_src).Child("data.dat");
        dataRef.GetBytesAsync(1048576 * 100).ContinueWith((Task<byte[]> task) =>
        {
            if (task.IsFaulted || task.IsCanceled || task.Result == null || task.Result.Length == 0)
            {
                print("Error at setUser: " + task.Exception);
            }
            else
            {
                byte[] data = task.Result;
                print("User data size " + (data.Length / 1000) + "kb");
                SecurePrefs.instance.preload(data,true);
                SecurePrefs.instance.posload();
            }
        });
    }

    /// <summary>
    /// Same download as setUser, but loaded with the flag false. The "vu" entries are set before
    /// posload so that Awake, run after the reload, enters view mode.
    /// </summary>
    public void startViewUser(PlayerInfo info)
    {
        if (loadingUser)
        {
            return;
        }
        loadingUser = true;

        print("Social: Start view user " + info.name);
        StorageReference storage = FirebaseStorage.DefaultInstance.RootReference;
        StorageReference dataRef = storage.Child("UsersData").Child(info.data_src).Child("data.dat");
        dataRef.GetBytesAsync(1048576 * 100).ContinueWith((Task<byte[]> task) =>
        {
            if (task.IsFaulted || task.IsCanceled || task.Result == null || task.Result.Length == 0)
            {
                print("Error at startViewUser: " + task.Exception);
                MsgManager.show(TextLang.get("view_failed"));
                loadingUser = false;
            }
            else
            {
                byte[] data = task.Result;
                print("View user data size " + (data.Length / 1000) + "kb");
                SecurePrefs.instance.preload(data,false);
                SecurePrefs.instance.set("vu", 1, false);
                SecurePrefs.instance.set("vu.n=", info.name, false);
                SecurePrefs.instance.set("vu.d=", info.data_src, false);
                SecurePrefs.instance.set("vu.i=", info.uid, false);
                SecurePrefs.instance.posload(() =>
                {
                    loadingUser = false;
                });
            }
        });
    }

    /// <summary>
    /// Reloads SecurePrefs from a null source with the flag true. The loadingUser guard stops
    /// overlapping reloads.
    /// </summary>
    public void stopViewUser()
    {
        if (loadingUser)
        {
            return;
        }
        loadingUser = true;

        SecurePrefs.instance.preload(null,true);
		SecurePrefs.instance.posload(()=>{
        	loadingUser = false;
		});
    }

    public bool isView()
    {
        return this.viewUser != null;
    }

    /// <summary>
    /// A viewed player's name takes precedence over the signed-in player's.
    /// </summary>
    public string getNickName()
    {
        if (this.viewUser != null)
        {
            return this.viewUser.name;
        }
        if (this.user != null)
        {
            return this.user.name;
        }
        return string.Empty;
    }

    public void save()
    {
        // Skipped until load has run, when unauthenticated, in view mode, or when either
        // persistence layer is not in normal mode.
        if (!loaded || !auth || isView() || !SecurePrefs.instance.isNormalMode() || !MapsPersistenceManager.instance.isNormalMode())
        {
            return;
        }

        print("Social: start save user data");

        // Profile writes are not awaited. relevance is the value computed at login.
        saveUser(this.user);

        StorageReference storage = FirebaseStorage.DefaultInstance.RootReference;
        StorageReference dataRef = storage.Child("UsersData").Child(this.user.data_src).Child("data.dat");
        // Uploads the current SecurePrefs bytes, overwriting the account's data.dat in Storage.
        dataRef.PutBytesAsync(SecurePrefs.instance.save()).ContinueWith((Task<StorageMetadata> task) =>
        {
            if (task.IsFaulted || task.IsCanceled)
            {
                print("Error at save: " + task.Exception.ToString());
            }
            else
            {
                print("Finished uploading user data");
            }
        });

    }

    /// <summary>
    /// Reads nothing. It marks the session loaded and backdates lastSave so that Update uploads on
    /// the next frame.
    /// </summary>
    public void load()
    {
        if (!auth)
        {
            return;
        }
        loaded = true;

        lastSave = Time.unscaledTime - autoSaveDelay;
    }
}
