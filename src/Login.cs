/*
 * Drives the login scene: it waits for a server connection through Fox, then either signs in alone
 * with the provider saved under the "autologin" preference or shows buttons for VK, Facebook,
 * Google Play, guest, offline play and a manual name/login/password form. Every provider path ends
 * the same way: it fills id_, pass_, name_ (plus photo for a new account) and calls loginEnter or
 * Reg, and the server's answer arrives in onLogin. A successful login stores the provider and
 * credentials in PlayerPrefs and loads the profile, while an unknown-user answer turns the same
 * provider into a registration. Once the profile arrives, Update waits for the Prefs queue to
 * drain, then preferences and championship data are requested in turn before the scene named in
 * the scene field loads. The evt and prov fields carry the choice between callbacks, so they must
 * be set before the provider call whose callback reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using com.playGenesis.VkUnityPlugin;
using Facebook.MiniJSON;
using ME.MSocial;
using UnityEngine.UI;
using Sfs2X.Entities.Data;
using System.Runtime;

public class Login : MonoBehaviour
{
    /// <summary>
    /// Image bytes sent with Reg. They come from the selected avatar, the default texture or a
    /// downloaded provider photo, and are an empty array when the download fails, so registration
    /// still goes ahead.
    /// </summary>
    public byte[] photo;

    /// <summary>
    /// Credentials built by the provider paths: loginEnter and Reg send id_ as the account key, and
    /// onLogin saves login_ and pass_ to PlayerPrefs after a successful login.
    /// </summary>
    string name_;
    string login_;
    string pass_;
    string email_;
    string id_;
    /// <summary>
    /// Sent as the last argument of Registration. It starts as the raw device identifier, and
    /// regGuest replaces it with that identifier prefixed by "GuT_".
    /// </summary>
    string loginID_;
    /// <summary>
    /// Either "reg" or "login". The Facebook, VK, Game Center and Google Play callbacks branch on
    /// it, so it must be set before the provider call that fires them.
    /// </summary>
    public string evt;
    /// <summary>
    /// Provider key ("vk", "fb", "gplus", "gameCenter", "guest" or "manual"). After a successful
    /// login it is written to the "autologin" preference, and AutoLogin matches on these exact
    /// strings.
    /// </summary>
    public string prov;
    /// <summary>
    /// Stops LoadGPlus from running twice. LoadVK also sets it; the unknown-user answer and the
    /// Google Play button clear it.
    /// </summary>
    bool isLogging;
    /// <summary>
    /// Set by the first Reg call so that later calls send nothing. Only an error "3" or "1" answer
    /// in onLogin clears it.
    /// </summary>
    bool isReged;
    public bool isGsucc;
    public bool isGameCenterSucc;
    public GameObject reff;
    public GameObject provs;
    public GameObject bt_vk;
    public GameObject bt_fb;
    public GameObject bt_guest;
    public GameObject bt_gplus;
    public GameObject bt_gameCenter;
    public GameObject bt_offline;
    /// <summary>
    /// When true, a successful connection shows the provider buttons instead of running AutoLogin.
    /// The VK button also passes it to VKLoging, so while it is set a VK tap registers rather than
    /// logs in.
    /// </summary>
    public bool but_is_enab;
    public string scene;
    public TextMesh text;
    /// <summary>
    /// Copied from Fox.forceGuest in INIT. When set, AutoLogin skips its normal guest branch and
    /// ends in guest registration or guest login, whatever it tried before.
    /// </summary>
    public bool forceGuest;
    /// <summary>
    /// Failed connection answers since the last success: the first failure retries once, and the
    /// second shows the offline button.
    /// </summary>
    public int countToConnect = 0;
    public float timeToReLogin = 0;
    public int countToLogin = 0;
    public float timeToLogin = 1.1f;
    public bool answerConnect = false;
    public bool provConnect = false;
    public VkApi vk;



    //отсюда ставится ручной вход
    public InputField iName;
    public InputField iLogin;
    public InputField iPass;
    public GameObject bt_mreg;
    public GameObject bt_mlog;
    public GameObject bt_mguest;
    public TextMesh error_name;
    public TextMesh error_login;
    public TextMesh error_pass;
    /// <summary>
    /// Recomputed every frame by Update from the form field lengths. The register button goes ahead
    /// only while it is true.
    /// </summary>
    bool isRegManual;



    public Texture2D def;
    public SpriteRenderer[] Avatars;
    public GameObject[] SelectSprite;
    /// <summary>
    /// Sprite whose texture becomes the guest photo. Start picks Avatars[0], and a click on an
    /// avatar switches to it and moves the highlight to the SelectSprite entry at the same index.
    /// </summary>
    public Sprite selectedAvatar;
    //отсюда ставится гуест
    public string manual_prefix;

    //отключить вход с фб
    public bool isFBdisabled;
    /// <summary>
    /// When set, INIT sets mt.isFacebook and connects at once, and every successful connection
    /// schedules LoginFB.
    /// </summary>
    public bool isFacebook;
    /// <summary>
    /// When set, INIT connects only if the saved autologin is "manual" or "guest". Otherwise it
    /// goes through ConButtons, so the user picks from the buttons.
    /// </summary>
    public bool isManual;
    public InputField nameGuestInput;

    //ждем получения подаркового пака

    public bool IsReciveSyncData;



    //ждем синхронизацию настроек пользователя
    bool isSync;

    /// <summary>
    /// Set once the Prefs queue is empty, so that Update requests preferences a single time.
    /// </summary>
    bool isEndSync;
    /// <summary>
    /// Queue length taken at Start and used as the denominator of the sync percentage. At zero the
    /// percentage text is skipped, which avoids a division by zero.
    /// </summary>
    int maxCountPrefSync;

    public GameObject socialUIPack;

    //сохранение
    float ActionSaveTime;
    int ActionSaveI;
    int ActionSaveCount;

    bool load;

    /// <summary>
    /// Stages the setup: social hooks run after 2 seconds and INIT after 4, while the default
    /// avatar and the sync baseline are set at once.
    /// </summary>
    void Start()
    {
        loginID_ = SystemInfo.deviceUniqueIdentifier;
        // Reset here so that a data-save flag from an earlier session does not carry into this
        // login.
        Fox.isReciveDataSave = false;

        Invoke("SocialServices", 2f);
        Invoke("INIT", 4f);

        selectedAvatar = Avatars[0].sprite;
        foreach(var sp in SelectSprite)
        {
            sp.SetActive(false);
        }
        SelectSprite[0].SetActive(true);

        // The count must be taken before any sync starts, or the percentage in Update would not
        // begin near 0.
        maxCountPrefSync = Prefs.Instance.prefs.Count;

        if(mt.GuestOnlyEnable)
        {
            socialUIPack.SetActive(false);
        }
    }

    /// <summary>
    /// Hooks the Google Play connection result and hides the Game Center button. Game Center login
    /// can still run through the "gameCenter" autologin value.
    /// </summary>
    void SocialServices()
    {
        GooglePlayConnection.ActionConnectionResultReceived += OnConnectionResultGPlus;

        bt_gameCenter.SetActive(false);
    }
   
    void INIT()
    {
        // The language is chosen first so that every loc.get call below returns text in it.
        LoadLang();

        isGsucc = mt.isGplus;
        isGameCenterSucc = mt.isGameCenter;
        if (isGsucc)
        {
            bt_gplus.SetActive(true);
        }
        // These handlers carry every server answer this scene reacts to. OnDestroy removes them,
        // because the Fox instance outlives the scene.
        Fox.Instance.OnLoginAction += onLogin;// Биндим событие получения от сервера сообщения о авторизации.
        Fox.Instance.OnReciveMe += onReciveMe;
        Fox.Instance.OnConnectionToServer += onConnection;// Событие получения ответа от сервера о состоянии соединения с сервером. (подключен/не_подключен).
        Fox.Instance.OnReciveDataSave += OnReciveDataSave;
        forceGuest = Fox.forceGuest;
        text.text = loc.get("connecttoserver");


        print("Google+ " + isGsucc);
        // The plain flow runs only when neither the Facebook-only nor the manual-only mode is set;
        // those modes have their own blocks further down.
        if (!isFacebook & !isManual)
        {
            // GetInt returns 0 for a missing key, so a fresh install lands here. onLogin writes 1
            // after the first successful login.
            if (PlayerPrefs.GetInt("firstgame") == 0)//первый запуск игры на пользовательском устройстве
            {
                // Google Play is already signed in: connect and queue a Google registration.
                // LoadGPlus keeps retrying every second until the player record exists.
                if (isGsucc)
                {
                    Fox.Instance.Connection();//инициализируем соединение. Если все ок, то наступает событие onReciveMe в котором можно начинать любые действия. Авторизация и т.д.

                    //коннектимся 30 сек и включаем кнопки
                    timeToReLogin = Time.time + 30;


                    provs.SetActive(false);
                    reff.SetActive(true);
                    prov = "gplus";
                    evt = "reg";
                    Invoke("LoadGPlus", timeToLogin);
                }
                else
                {
                    // With the flag set, onConnection shows the buttons instead of logging in on
                    // its own.
                    but_is_enab = true;//присваиваем флагу that буль
                    Invoke("ConButtons", timeToLogin);//коннектимся через Х секунд и присваиваем,что флагу that true и включаем кнопки
                }
            }// если НЕ первый запуск проверяем на автовход. Если автовход то запускем соединение.
            else
            {
                // A saved provider means the flag stays false, so a successful connection runs
                // AutoLogin with that provider.
                string autoLogin = PlayerPrefs.GetString("autologin");
                if (autoLogin != string.Empty)
                {
                    Fox.Instance.Connection();//запускаем соединенрие с сервером. Если все норм, то наступает событие onReciveMe
                }
                else
                {
                    //иначе не запускаем автовход
                    but_is_enab = true;
                    Invoke("ConButtons", timeToLogin);
                }
            }
        }
        ///init VK

        vk = VkApi.VkApiInstance;
        vk.LoggedIn += Vk_LoggedIn;
        vk.AccessDenied += Vk_AccessDenied;

        //вход фаебука
        if (!isFBdisabled)
        {
            // Init runs only once per app, but the handlers are attached on every INIT, and
            // OnDestroy removes them again.
            if (!SPFacebook.Instance.IsInited)
            {
                SPFacebook.Instance.Init();
            }
            SPFacebook.OnInitCompleteAction += OnInitFB;
            SPFacebook.OnAuthCompleteAction += OnAuthFB;
            SPFacebook.OnUserDataRequestCompleteAction += OnUserDataLoadedFB;
        }

        // Both branches connect. The Facebook login itself starts later, when onConnection
        // schedules LoginFB.
        if (isFacebook)
        {
            mt.isFacebook = true;
            string FBLogin = PlayerPrefs.GetString("autologin");
            if (FBLogin == "fb")
            {
                Fox.Instance.Connection();
            }
            else
            {
                Fox.Instance.Connection();
            }         
        }

        if (isManual)
        {
            // "manual" and "guest" autologins connect and then go through AutoLogin. Any other
            // value leaves the choice to the user.
            string FBLogin = PlayerPrefs.GetString("autologin");

            if (FBLogin == "manual")
            {
                Fox.Instance.Connection();
            }
            else
            {
                if(FBLogin == "guest")
                {
                    Fox.Instance.Connection();
                }
                else
                {
                    but_is_enab = true;
                    Invoke("ConButtons", timeToLogin);
                }           
            }
        }
    }

    /// <summary>
    /// Scheduled by onConnection when isFacebook is set. With evt "login", OnUserDataLoadedFB ends
    /// in loginEnter rather than in registration.
    /// </summary>
    void LoginFB()
    {
        //коннектимся 30 сек и включаем кнопки
        timeToReLogin = Time.time + 30;


        provs.SetActive(false);
        reff.SetActive(true);
        prov = "fb";
        evt = "login";
        SPFacebook.Instance.Login(new string[] { "email,publish_actions,user_friends" });
    }

   

    void onHideUnity(bool isUnityShown)
    {
        print("Фейсбук - " + isUnityShown);
    }

    /// <summary>
    /// Removes every handler added in SocialServices and INIT. The Facebook ones are removed only
    /// if the plugin instance still exists.
    /// </summary>
    void OnDestroy()
    {
        Fox.Instance.OnLoginAction -= onLogin;
        Fox.Instance.OnReciveMe -= onReciveMe;
        Fox.Instance.OnConnectionToServer -= onConnection;
        Fox.Instance.OnReciveDataSave -= OnReciveDataSave;

        if (SPFacebook.Instance != null)
        {
            SPFacebook.OnInitCompleteAction -= OnInitFB;
            SPFacebook.OnAuthCompleteAction -= OnAuthFB;
            SPFacebook.OnUserDataRequestCompleteAction -= OnUserDataLoadedFB;
        }
        vk.LoggedIn -= Vk_LoggedIn;
        vk.AccessDenied -= Vk_AccessDenied;
        GooglePlayConnection.ActionConnectionResultReceived -= OnConnectionResultGPlus;

    }

    /// <summary>
    /// Unsubscribes itself first so that it runs once. It then asks for championship data;
    /// OnGetCurrentChamp finishes the chain by loading the next scene.
    /// </summary>
    void OnGetPref()
    {
        Fox.Instance.OnGetPref -= OnGetPref;
        text.text = "Полученние данных о чемпионатах";
        Fox.Instance.OnGetCurrentChamp += OnGetCurrentChamp;
        Fox.GetScoreChamp(0);
        Fox.GetCurrentChamp();
        Ligas.Instance.Init();
    }

    /// <summary>
    /// Last step of the post-login chain: it reports the login provider to analytics when that
    /// service is present, then leaves the scene.
    /// </summary>
    void OnGetCurrentChamp()
    {
        Fox.Instance.OnGetCurrentChamp -= OnGetCurrentChamp;

        if (GAnalytics.Instance)
        {
            GAnalytics.Instance.SetLoginProvider();
        }
        Application.LoadLevel(scene); // Забиваем на главное меню. Перекидываем сразу на главный экран.
    }
    /// <summary>
    /// Runs three jobs each frame: the Prefs sync progress, live checks on the manual form, and
    /// click handling for every button and avatar.
    /// </summary>
    void Update()
    {
       
        //синхронизация Prefs
        if (isSync && maxCountPrefSync > 0)
        {
            if(!isEndSync)
            {
                // Integer progress, for example 8 items at start with 2 left gives 100 - 200 / 8 =
                // 75 %. With 3 left it gives 100 - 37 = 63 %, because the division truncates.
                text.text = "Синхрониация действий: " + (100 - Prefs.Instance.prefs.Count * 100 / maxCountPrefSync) + " % ";
            }
        }

        // When the queue is empty, the preferences request is sent exactly once, guarded by
        // isEndSync; its answer arrives in OnGetPref.
        if (isSync && Prefs.Instance.prefs.Count == 0)
        {
            if (!isEndSync)
            {
                isEndSync = true;
                Fox.Instance.OnGetPref += OnGetPref;
                Fox.Instance.GetPref();
            }
        }

        //Форма регистрации

        int errors = 0;
        //Проверяем имя

        if (iName.text.Trim().Length < 3)
        {
            // Form rules, all counted after trimming: name and login need at least 3 characters
            // and the password at least 5. Each failing field shows its own error label.
            if (!error_name.gameObject.activeSelf) error_name.gameObject.SetActive(true);
            errors++;
        }
        else
        {          
            if (error_name.gameObject.activeSelf) error_name.gameObject.SetActive(false);
        }

        //Проверяем пароль

        if(iPass.text.Trim().Length < 5)
        {
            if (!error_pass.gameObject.activeSelf) error_pass.gameObject.SetActive(true);
            errors++;
        }
        else
        {
            if (error_pass.gameObject.activeSelf) error_pass.gameObject.SetActive(false);
        }

        //Проверяем логин

        if (iLogin.text.Trim().Length < 3)
        {
            if (!error_login.gameObject.activeSelf) error_login.gameObject.SetActive(true);
            errors++;
        }
        else
        {
            if (error_login.gameObject.activeSelf) error_login.gameObject.SetActive(false);
        }

        //флаг все ли правильно
        if (errors == 0)
        {
            // Any single failing field blocks registration; the button then only plays its error
            // animation.
            isRegManual = true;
        }
        else
        {
            isRegManual = false;
        }

        if (Input.GetMouseButtonDown(0))// Определяем поподание в объект "Кнопка"
        {
            // The screen point is turned into world space and cast along +Z in 2D physics, so the
            // hit is whichever 2D collider lies under the pointer. Each button check below is a
            // separate if against that one collider.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector3.forward);// Луч из точки пересекающий плоскасть в точке (x1, y1).
            if (hit.collider != null)
            {
                if (hit.collider.gameObject == bt_vk)// Если попало в кнопку вк
                {
                    // As with the other providers, the buttons are hidden and the waiting panel
                    // shown before the provider call.
                    timeToReLogin = Time.time + 30;
                    provs.SetActive(false);
                    reff.SetActive(true);
                    VKLoging(but_is_enab);
                }
                // The guest button and the manual form's guest button both register a new guest
                // account. An existing account is resolved through onLogin's "new" branch.
                if (hit.collider.gameObject == bt_guest || hit.collider.gameObject == bt_mguest)
                {
                    //коннектимся 30 сек и включаем кнопки
                    timeToReLogin = Time.time + 30;
                    provConnect = true;
                    provs.SetActive(false);
                    reff.SetActive(true);
                    regGuest();
                }// аналогично с FB 
                if (hit.collider.gameObject == bt_fb)
                {
                    timeToReLogin = Time.time + 30;
                    provs.SetActive(false);
                    reff.SetActive(true);
                    prov = "fb";
                    evt = "reg";
                    // A Facebook session that is already open skips the dialog and goes straight
                    // to loading user data, which leads to OnUserDataLoadedFB.
                    if (!SPFacebook.Instance.IsLoggedIn)
                    {
                        SPFacebook.Instance.Login(new string[] { "email,public_profile,user_friends" });
                    }
                    else
                    {
                        SPFacebook.Instance.LoadUserData();
                    }
                }

                if (hit.collider.gameObject == bt_gameCenter)
                {
                    timeToReLogin = Time.time + 30;
                    provs.SetActive(false);
                    reff.SetActive(true);
                    prov = "gameCenter";
                    evt = "reg";
                }

                if (hit.collider.gameObject == bt_gplus)
                {
                    timeToReLogin = Time.time + 30;
                    provs.SetActive(false);
                    reff.SetActive(true);
                    prov = "gplus";
                    evt = "reg";
                    // A signed-in Google player is read at once, with isLogging cleared so that
                    // LoadGPlus is not blocked. Otherwise the Connect result arrives in
                    // OnConnectionResultGPlus, which calls LoadGPlus.
                    if (isGsucc)
                    {
                        isLogging = false;
                        LoadGPlus();
                    }
                    else
                    {
                        GooglePlayConnection.Instance.Connect();
                    }
                }

                if (hit.collider.gameObject == bt_mreg)
                {
                    timeToReLogin = Time.time + 30f;
                    if (isRegManual)
                    {
                        prov = "manual";
                        evt = "reg";
                        // The trimmed values are sent, so spaces at either end of the typed text
                        // are never part of the account.
                        string name = iName.text.Trim();
                        string login = iLogin.text.Trim();
                        string pass = iPass.text.Trim();
                        regManual(name, login, pass);

                        provs.SetActive(false);
                        reff.SetActive(true);
                    }
                    else
                    {
                        //ставим анимацию ошибки формы регистрации
                        bt_mreg.GetComponent<Animator>().SetTrigger("error");
                    }
                }

                if (hit.collider.gameObject == bt_mlog)
                {
                    timeToReLogin = Time.time + 30f;
                    bool isFormValid = true;
                    // Login uses the same length rules as registration but ignores the name field.
                    if(iPass.text.Trim().Length < 5 || iLogin.text.Trim().Length < 3)
                    {
                        isFormValid = false;
                    }
                    if (isFormValid)
                    {
                        prov = "manual";
                        evt = "login";
                        string login = iLogin.text.Trim();
                        string pass = iPass.text.Trim();

                         loginManual(login, pass);

                        provs.SetActive(false);
                        reff.SetActive(true);
                    }
                    else
                    {
                        //ставим анимацию ошибки формы регистрации
                        bt_mlog.GetComponent<Animator>().SetTrigger("error");
                    }
                }

                if (hit.collider.gameObject == bt_offline)
                {
                    // Loads the main menu by name without any server login.
                    Application.LoadLevel("main_menu");
                }

                if(hit.collider.gameObject == Avatars[0].gameObject)
                {
                    selectedAvatar = Avatars[0].sprite;
                    foreach (var s in SelectSprite) s.SetActive(false);
                    SelectSprite[0].SetActive(true);
                }
                if (hit.collider.gameObject == Avatars[1].gameObject)
                {
                    selectedAvatar = Avatars[1].sprite;
                    foreach (var s in SelectSprite) s.SetActive(false);
                    SelectSprite[1].SetActive(true);
                }
                if (hit.collider.gameObject == Avatars[2].gameObject)
                {
                    selectedAvatar = Avatars[2].sprite;
                    foreach (var s in SelectSprite) s.SetActive(false);
                    SelectSprite[2].SetActive(true);
                }
            }
        }
    }

    void OnInitFB()
    {
        if (SPFacebook.Instance.IsLoggedIn)
        {
        }
    }

    /// <summary>
    /// Called after the Facebook login dialog. A live session moves on to user data, and an error
    /// brings the provider buttons back.
    /// </summary>
    void OnAuthFB(FB_Result result)
    {
        if (SPFacebook.Instance.IsLoggedIn)
        {
            print("Вошли в FB: OnAuthFB");
            SPFacebook.Instance.LoadUserData();
        }
        if (result.Error != null)
        {
            provs.SetActive(true);
            reff.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the Facebook account from the user data. For a new account the photo is fetched first
    /// and LoadFBPhoto calls Reg; for a login the server is asked at once.
    /// </summary>
    void OnUserDataLoadedFB(FB_Result result)
    {
        if (result.Error == null)
        {
            SPFacebook.Instance.userInfo.LoadProfileImage(FB_ProfileImageSize.square);

            // The password is derived from the Facebook id plus a fixed suffix, so every device
            // computes the same pair for the same account and nothing needs storing.
            id_ = "fb_id" + SPFacebook.Instance.userInfo.Id;
            login_ = id_;
            pass_ = mt.CalculateMD5Hash(id_ + "<PASSWORD_SALT>");
            name_ = SPFacebook.Instance.userInfo.Name;

            if (evt == "reg")
            {
                string furl = SPFacebook.Instance.userInfo.GetProfileUrl(FB_ProfileImageSize.large);
               StartCoroutine( LoadFBPhoto(furl));
            }

            if (evt == "login")
            {
                loginEnter();
            }
        }
        else
        {
            print(result.Error);
            text.text = loc.get("failinFB");
            reff.SetActive(false);
            provs.SetActive(true);

        }
    }

    //провал входа ВК
    void Vk_AccessDenied(object sender, Error error)
    {
        reff.SetActive(false);
        provs.SetActive(true);
        text.text = loc.get("failinVK");
    }

    //вход вк
    void VKLoging(bool isRegVk)
    {
        // Both branches set prov to "vk"; only evt depends on the flag.
        if (isRegVk)
        {
            prov = "vk";
            evt = "reg";
        }
        else
        {
            prov = "vk";
            evt = "login";
        }
        // An open VK session skips the login screen and calls vk.onLoggedIn directly.
        if (!vk.IsUserLoggedIn)
        {
            vk.Login();
        }
        else
        {
            vk.onLoggedIn();
        }
    }

    void Vk_LoggedIn()
    {
        // Any VK login, new or restored, goes on to the profile request; its answer is handled by
        // LoadedProfVK.
        LoadVK();
    }

    void ConButtons()
    {
        // Only connects. The buttons appear in onConnection, because callers set but_is_enab to
        // true first.
        Fox.Instance.Connection();
    }

    void onConnection(bool state)//событие получения ответа от сервера о состоянии соединения с сервером. (подключен/не_подключен).
    {
        // A success resets the failure count. With but_is_enab false the saved provider is used
        // through AutoLogin after timeToLogin seconds.
        answerConnect = true;
        timeToReLogin += Time.time + 10;
        if (state)
        {
            countToConnect = 0;
            if (but_is_enab)
            {              
                if (reff != null) reff.SetActive(false);
                if (provs != null) provs.SetActive(true);
            }
            else
            {
                Invoke("AutoLogin", timeToLogin);
            }

            if (isFacebook)
            {
                Invoke("LoginFB", timeToLogin);
            }
            if (text != null) text.text = loc.get("connected");

        }
        else
        {
            if (provs.activeSelf) provs.SetActive(false);
            reff.SetActive(true);
            text.text = loc.get("connectedfail");
            // Trace: first failure, count 0, reconnect and count becomes 1. Second failure, no
            // retry, count becomes 2 and only the offline button stays. Later failures neither
            // retry nor change the screen again.
            if (countToConnect < 1)
            {
                Fox.Instance.Connection();
            }
            countToConnect++;
            if (countToConnect == 2)
            {
                //нет доступа
                provs.SetActive(false);
                reff.SetActive(false);
                bt_offline.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reads the saved provider and restarts its flow with evt "login". The checks are separate ifs
    /// rather than else-if, so the empty and forceGuest checks at the end still run after a
    /// provider branch.
    /// </summary>
    void AutoLogin()
    {
        reff.SetActive(true);
        string autoLogin = PlayerPrefs.GetString("autologin");
        if (autoLogin == "gplus")
        {
            evt = "login";
            prov = "gplus";
            text.text = loc.get("loginwithGoogle");
            if (isGsucc)
            {
                Invoke("LoadGPlus", 1);
            }
            else
            {
              GooglePlayConnection.Instance.Connect();
            }
        }
        if (autoLogin == "vk")
        {
            evt = "login";
            prov = "vk";
            VKLoging(false);
        }
        if (autoLogin == "gameCenter")
        {
            evt = "login";
            prov = "gameCenter";
            if (isGameCenterSucc)
            {
                // Game Center already authenticated: read the player after a second. Otherwise
                // Init is called, and nothing shown here calls LoadGameCenter after it.
                Invoke("LoadGameCenter", 1);
            }
            else
            {
                GameCenterManager.Init();
            }
        }
        if (autoLogin == "fb")
        {
            evt = "login";
            prov = "fb";
            if (!SPFacebook.Instance.IsLoggedIn)
            {
                SPFacebook.Instance.Login(new string[] { "email,public_profile,user_friends" });
            }
            else
            {
                SPFacebook.Instance.LoadUserData();
            }
        }

        // Skipped when forceGuest is set, because the block at the end already handles the guest
        // case.
        if(autoLogin == "guest" & !forceGuest)
        {
            loginGuest();
        }

        // Without a saved provider, and unless a registration is under way, the user chooses from
        // the buttons.
        if (autoLogin == string.Empty & evt != "reg")
        {
            provs.SetActive(true);
            reff.SetActive(false);
        }

        if (autoLogin == "manual")
        {
            loginManual();
        }
           

        if (forceGuest)
        {
            //заставка web 
            if (autoLogin != "guest")
            {
                // With forceGuest, a device without a saved guest account always registers one,
                // even if another provider was saved.
                regGuest();
            }
            else
            {
                loginGuest();
            }
        }
    }

    /// <summary>
    /// Restores a manual or guest session from PlayerPrefs. The values are sent as stored, because
    /// onLogin saved them already prefixed and hashed.
    /// </summary>
    void loginManual()
    {
        provConnect = true;
        evt = "login";
        prov = "manual";
        login_ = PlayerPrefs.GetString("loginto");
        id_ =  PlayerPrefs.GetString("loginto");
        pass_ = PlayerPrefs.GetString("passto");
        name_ = login_;
        text.text = loc.get("manualLogin");
        Invoke("loginEnter", 1);
    }

    /// <summary>
    /// Builds the credentials the same way as regManual: the prefix before the login and an MD5 of
    /// the password plus a fixed suffix. A login therefore matches only an account registered with
    /// the same manual_prefix.
    /// </summary>
    void loginManual(string rLogin, string rPass)
    {
        provConnect = true;
        evt = "login";
        prov = "manual";
        login_ = manual_prefix + rLogin;
        id_ = login_;
        pass_ = mt.CalculateMD5Hash(rPass + "<PASSWORD_SALT>");
        name_ = login_;
        text.text = loc.get("manualLogin");
        Invoke("loginEnter", 1);
    }

    /// <summary>
    /// Manual accounts always get the default texture as their photo. Reg sends the request only if
    /// no registration has been sent since the last error.
    /// </summary>
    void regManual(string rName, string rLogin, string rPass)
    {
        provConnect = true;
        evt = "reg";
        prov = "manual";
        text.text = "Регистрация";
        login_ = manual_prefix + rLogin;
        pass_ = mt.CalculateMD5Hash(rPass + "<PASSWORD_SALT>");
        id_ = login_;
        name_ = rName;
        photo = def.EncodeToPNG();
        Reg();
    }

    /// <summary>
    /// The password here is the one the server returned at guest registration, saved by onLogin.
    /// </summary>
    void loginGuest()
    {
        provConnect = true;
        evt = "login";
        prov = "guest";
        login_ = PlayerPrefs.GetString("loginto");
        id_ = PlayerPrefs.GetString("loginto");
        pass_ = PlayerPrefs.GetString("passto");
        name_ = login_;
        text.text = loc.get("loginwithGuest");
        Invoke("loginEnter", 1);
    }

    /// <summary>
    /// The login is left empty for the server to assign. The password is an MD5 of "GuT_" plus the
    /// device identifier, so one device always yields the same guest password.
    /// </summary>
    void regGuest()
    {
        provConnect = true;
        evt = "reg";
        prov = "guest";
        text.text = loc.get("regwithGuest");
        login_ = string.Empty;
        id_ = string.Empty;
        loginID_ ="GuT_" + SystemInfo.deviceUniqueIdentifier;
        pass_ = mt.CalculateMD5Hash(loginID_);

        // Strips / \ : ; < > ? and % from the typed guest name. An empty field still registers,
        // with an empty name.
        name_ = nameGuestInput.text.Trim().Replace("/", string.Empty).Replace("\\", string.Empty).Replace(":", string.Empty).Replace(";", string.Empty).Replace("<", string.Empty).Replace(">", string.Empty).Replace("?", string.Empty).Replace("%", string.Empty);
        photo = selectedAvatar.texture.EncodeToPNG();
        Reg();
    }

    /// <summary>
    /// The profile has arrived: record the provider and start the Prefs sync that Update watches.
    /// </summary>
    void onReciveMe()
    {
        mt.provider = prov;
        isSync = true;
        text.text = "Синхронизация магазина";
    }

    void OnReciveDataSave()
    {
        IsReciveSyncData = true;
        Fox.GetScoreChamp(0);
    }

    void onLogin(SFSObject evts)
    {

        // Success stores the provider for autologin and sets firstgame, so the next launch goes
        // through AutoLogin.
        if (evts.GetBool("islogin"))//авторизация прошла успешно
        {
            answerConnect = false;
            PlayerPrefs.SetString("autologin", prov);//записываем в настройки автоавторизацию.
            PlayerPrefs.SetInt("firstgame", 1);//следующий запуск входит сам
            // For a new guest the server returns the assigned login and password. They are saved,
            // the user is logged out and a fresh guest login runs with them, and returning skips
            // the profile load of this pass.
            if (evts.GetBool("new"))//новый пользователь
            {
                login_ = evts.GetUtfString("login");
                pass_ = evts.GetUtfString("pass");
                if (prov == "guest")
                {
                    PlayerPrefs.SetString("loginto", login_);
                    PlayerPrefs.SetString("passto", pass_);
                    Fox.LogOutUser();//кикаем фокса с сервера
                    loginGuest();
                    return;
                }
            }
            // For guests the server's login replaces the empty login_ that regGuest sent.
            if (prov == "guest")
            {
                login_ = evts.GetUtfString("login");
                print("LoginTO: " + evts.GetUtfString("login"));
            }
            // Saved for loginManual and loginGuest on later launches, and handed to Fox for the
            // rest of the session.
            PlayerPrefs.SetString("loginto", login_); // первый раз заходим и сохр	 логин и пароль для совершения авторизации впоследствии.
            PlayerPrefs.SetString("passto", pass_);
            Fox.isLoginUser = true;
            Fox.passUser = pass_;
            Fox.loginUser = login_;
            text.text = loc.get("loadprofile");
            Fox.LoadMe();//загружаем инфу о юзере.
            print("LoadMe ...");
        }
        else // авторизация не прошла
        {
            string errorid = evts.GetUtfString("error");
            // Error "3" (no such user) turns the same provider into a registration. evt becomes
            // "reg" and the isLogging and isReged guards are cleared so that the provider calls
            // can run again.
            if (errorid.Equals("3"))//если пользователя нет на сервере.
            {
                timeToReLogin = Time.time + 30;
                text.text = loc.get("usernotExt");
                evt = "reg";
                isLogging = false;
                isReged = false;
                if (prov == "gplus")
                {
                    Invoke("LoadGPlus", 1);
                }
                if (prov == "guest")
                {
                    // regGuest runs after a one-second delay and rebuilds the guest credentials
                    // from the device identifier.
                    Invoke("regGuest", 1);
                }
                if (prov == "vk")
                {
                    VKLoging(true);
                }

                if (prov == "fb")
                {
                    provs.SetActive(false);
                    reff.SetActive(true);
                    prov = "fb";
                    evt = "reg";
                    SPFacebook.Instance.Login(new string[] { "email,publish_actions,user_friends" });
                }

                if(prov == "manual")
                {
                    // A manual login has no data to register with, so the buttons come back and
                    // the user fills in the form.
                    provs.SetActive(true);
                }
            }
            // Error "2" is the guest refusal: the buttons come back for another choice.
            if (errorid.Equals("2"))
            {
                //нет доступа гостевому входу
                text.text = loc.get("failloginGuest");
                timeToReLogin = Time.time + 10;
                if (provs != null) provs.SetActive(true);
                if (reff != null) reff.SetActive(false);
            }
            
            // Error "1" re-enables registration by clearing isReged. For manual registration the
            // message reads as a taken name; in every other case it is the bad login or password
            // text.
            if (errorid.Equals("1"))
            {
                provs.SetActive(true);
                isReged = false;
                text.text = loc.get("badloginpass");
                if (prov == "manual" && evt == "reg")
                {
                    text.text = "Такой пользователь уже есть";
                }
                else
                {
                    if (prov == "manual" && evt == "login")
                    {
                        text.text = loc.get("badloginpass");
                    }
                }   
                timeToReLogin = Time.time + 10;
            }
           
        }
    }

    void loginEnter()
    {

        // Used by every login path. The answer comes back in onLogin.
        Fox.Login(id_, pass_);
    }

    void Reg()
    {
        // The guard keeps a repeat call from sending the request again until onLogin clears
        // isReged on an error answer.
        if (!isReged)
        {
            isReged = true;
            Fox.Registration(id_, pass_, name_, photo,string.Empty, loginID_);
        }
    }

    void OnConnectionResultGPlus(GooglePlayConnectionResult result)
    {
        // Only SUCCESS is handled. It shows the Google button and, if a Google flow is already
        // chosen, reads the player a second later.
        if (result.code == GP_ConnectionResultCode.SUCCESS)
        {
            isGsucc = true;
            mt.isGplus = isGsucc;
            if (isGsucc)
            {
                bt_gplus.SetActive(true);
            }
            if (prov == "gplus")
            {
                Invoke("LoadGPlus", 1);
            }
        }
    }

    public void LoadVK()
    {
        isLogging = true;
        // Asks for the user's name and 200-pixel photo; the answer comes back in LoadedProfVK.
        string requestString = "users.get?fields=photo_200&name_case=Nom";
        VKRequest request = new VKRequest()
        {
            url = requestString,
            CallBackFunction = LoadedProfVK
        };

        vk.Call(request);


        if (provs != null) provs.SetActive(false);
        if (reff != null) reff.SetActive(true);
    }

    void LoadedProfVK(VKRequest r)
    {
        if (r.error == null)
        {
            provConnect = true;


            //коннектимся 30 сек и включаем кнопки
            timeToReLogin = Time.time + 30;



            // The answer is expected as an object whose "response" list holds the user in its
            // first entry. A missing name part becomes an empty string, so a user with neither
            // name gets " ".
            Dictionary<string, object> json = Json.Deserialize(r.response) as Dictionary<string, object>;
            List<object> nameList = (List<object>)json["response"];
            Dictionary<string, object> name = (Dictionary<string, object>)nameList[0];
            if (evt == "reg")
            {
                string fName = string.Empty;
                string lName = string.Empty;
                if (name.ContainsKey("first_name")) fName = name["first_name"].ToString();
                if (name.ContainsKey("last_name")) lName = name["last_name"].ToString();

                name_ = fName + " " + lName;
                // Key and password come from the VK id with the "vk_id" prefix and the same fixed
                // hash suffix as the other providers. The photo coroutine then calls Reg.
                id_ = "vk_id" + name["id"].ToString();
                login_ = id_;
                pass_ = mt.CalculateMD5Hash(id_ + "<PASSWORD_SALT>");

                string phstring = string.Empty;
                if (name.ContainsKey("photo_200")) phstring = name["photo_200"].ToString();
                StartCoroutine(LoadVkPhoto(phstring));
            }
            if (evt == "login")
            {
                string fName = string.Empty;
                string lName = string.Empty;
                if (name.ContainsKey("first_name")) fName = name["first_name"].ToString();
                if (name.ContainsKey("last_name")) lName = name["last_name"].ToString();
                name_ = fName + " " + lName;
                id_ = "vk_id" + name["id"].ToString();
                login_ = id_;
                pass_ = mt.CalculateMD5Hash(id_ + "<PASSWORD_SALT>");
                loginEnter();
            }
        }
        else
        {
            text.text = loc.get("failloadprofile");
            if (provs != null) provs.SetActive(true);
            if (reff != null) reff.SetActive(false);
        }
    }

    public void LoadGameCenter()
    {
        GK_Player player = GameCenterManager.Player;
        if (evt == "reg")
        {
            provConnect = true;
            name_ = GameCenterManager.Player.Alias;
            // Colons in the Game Center id become underscores before the id is used as the account
            // key.
            id_ = "gios_id" + player.Id.Replace(":", "_");
            pass_ = mt.CalculateMD5Hash(id_ + "<PASSWORD_SALT>");
            // Without a small photo the registration carries an empty byte array.
            if (player.SmallPhoto != null)
            {
                photo = player.SmallPhoto.EncodeToPNG();
            }
            else
            {
                photo = new byte[0];
            }
            Reg();
        }
        if (evt == "login")
        {
            provConnect = true;
            name_ = GameCenterManager.Player.Alias;
            id_ = "gios_id" + player.Id.Replace(":", "_");
            login_ = id_;
            pass_ = mt.CalculateMD5Hash(id_ + "<PASSWORD_SALT>");
            loginEnter();
        }
    }

    public void LoadGPlus()
    {
        // The guard stops a second pass while one is under way; it is reset on error "3" and by
        // the Google button.
        if (!isLogging)
        {
            GooglePlayerTemplate player = GooglePlayManager.Instance.player;

            if (player != null)
            {
                isLogging = true;
                if (evt == "reg")
                {
                    provConnect = true;
                    name_ = player.name;
                    id_ = "g_id" + player.playerId;
                    login_ = id_;
                    pass_ = mt.CalculateMD5Hash(id_ + "<PASSWORD_SALT>");
                    StartCoroutine(LoadGPlusPhoto(player.hiResImageUrl));
                }
                if (evt == "login")
                {
                    provConnect = true;
                    name_ = player.name;
                    id_ = "g_id" + player.playerId;
                    login_ = id_;
                    pass_ = mt.CalculateMD5Hash(id_ + "<PASSWORD_SALT>");
                    loginEnter();
                }
            }
            else
            {
                // No player data yet: try again in one second, with no limit on the number of
                // tries.
                Invoke("LoadGPlus", 1);
            }
        }
    }

    public IEnumerator LoadFBPhoto(string url)
    {
        // The URL is escaped before the request. Success or failure, Reg is called, with an empty
        // photo on failure.
        WWW www = new WWW(Uri.EscapeUriString(url));
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {         
            // Facebook photos are made square before encoding; the VK and Google photos are sent
            // as downloaded.
            Texture2D square = QuadTexture(www.texture);
            photo = square.EncodeToPNG();
            Reg();
        }
        else
        {
            photo = new byte[0];
            Reg();
        }
    }

    /// <summary>
    /// Returns a square texture from the bottom-left corner with the shorter side as its size. For
    /// example, 200x300 gives newSize 200 and copies pixels (0,0) to (199,199). A square input is
    /// returned as the same object.
    /// </summary>
    Texture2D QuadTexture(Texture2D input)
    {
        int newSize = 0;
        if(input.width < input.height)
        {
            newSize = input.width;
        }
        if (input.width > input.height)
        {
            newSize = input.height;
        }
        if (input.width == input.height)
        {
            return input;
        }
        Texture2D output = new Texture2D(newSize, newSize);
        Color[] pixels = input.GetPixels(0, 0, newSize, newSize);
        output.SetPixels(pixels);
        return output;
    }

    public IEnumerator LoadVkPhoto(string url)
    {
        WWW www = new WWW(Uri.EscapeUriString(url));
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            photo = www.texture.EncodeToPNG();
            Reg();
        }
        else
        {
            photo = new byte[0];
            Reg();
        }
    }

    public IEnumerator LoadGPlusPhoto(string url)
    {
        // Unlike the VK and Facebook downloads, this URL is used without escaping.
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            photo = www.texture.EncodeToPNG();
            Reg();
        }
        else
        {
            photo = new byte[0];
            Reg();
        }
    }

    void LoadLang()
    { if (PlayerPrefs.GetString("lang") == String.Empty)
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Russian:
                    loc.default_language = SystemLanguage.Russian;
                    break;
                case SystemLanguage.English:
                    loc.default_language = SystemLanguage.English;
                    break;
                case SystemLanguage.Czech:
                    loc.default_language = SystemLanguage.Czech;
                    break;
                case SystemLanguage.German:
                    loc.default_language = SystemLanguage.German;
                    break;
                case SystemLanguage.Spanish:
                    loc.default_language = SystemLanguage.Spanish;
                    break;
                case SystemLanguage.Ukrainian:
                    loc.default_language = SystemLanguage.Ukrainian;
                    break;
                case SystemLanguage.Slovak:
                    loc.default_language = SystemLanguage.Slovak;
                    break;
                case SystemLanguage.French:
                    loc.default_language = SystemLanguage.French;
                    break;
                default:
                    loc.default_language = SystemLanguage.English;
                    break;
            }
        }
        else
        {
            // Saved codes must match these strings exactly; any other value falls back to English.
            switch (PlayerPrefs.GetString("lang"))
            {
                case "Rus":
                    loc.default_language = SystemLanguage.Russian;
                    break;
                case "Eng":
                    loc.default_language = SystemLanguage.English;
                    break;
                case "Cze":
                    loc.default_language = SystemLanguage.Czech;
                    break;
                case "Ger":
                    loc.default_language = SystemLanguage.German;
                    break;
                case "Spa":
                    loc.default_language = SystemLanguage.Spanish;
                    break;
                case "Ukr":
                    loc.default_language = SystemLanguage.Ukrainian;
                    break;
                case "Port":
                    loc.default_language = SystemLanguage.Portuguese;
                    break;
                case "Slovak":
                    loc.default_language = SystemLanguage.Slovak;
                    break;
                case "French":
                    loc.default_language = SystemLanguage.French;
                    break;
                default:
                    loc.default_language = SystemLanguage.English;
                    break;
            }
        }
    }
}
