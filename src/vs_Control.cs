/*
 * Handles licence registration for the app and the dialogs that report its outcome. A typed key is
 * joined, checked locally, then sent with the e-mail and adapter addresses to ServerURL; a
 * successful reply stores the registration id in PlayerPrefs under the Reginfo key. Every other
 * path reads that key to decide between free and registered state. At start-up the stored id is
 * re-checked with the server: a blocked reply moves it to the backup key and quits, and an
 * unblocked reply restores it from the backup. Each request URL builder also overwrites
 * ServerHost, so ServerHost holds the most recently built URL.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Analytics;
using System.Linq;
using AppSoftware.LicenceEngine.KeyVerification;
using AppSoftware.LicenceEngine.Common;

public class vs_Control : MonoBehaviour
{
    public static string _APP_FREE_VERSION = "Free Version";
    public static string _APP_REGINFO = "Reginfo";
    public static string _APP_BKP_REGINFO = "bkpReginfo";
    public static string _KEY_IS_BLOCKED = "This registration is blocked";
    public static string _KEY_IS_NOT_BLOCKED = "0";

    public static string _FREEVERSION = "Free Version";

    public List<vsMessages> vsMessageRecord = new List<vsMessages>();
    public List<vsMessages> vsMessageRecordG = new List<vsMessages>();

    private string userEnteredLicenceKeyStr = "";
    private PkvLicenceKeyResult result = PkvLicenceKeyResult.KeyInvalid;

    /// <summary>
    /// Message shown by ShowResult when its msg_Code matches the code requested; the Color is
    /// applied to the header text.
    /// </summary>
    [System.Serializable]
    public class vsMessages
    {
        public int msg_Code;
        public string msg_Header_Text;
        public Color msg_Header_Color;
        public string msg_Detail;
    }

    /// <summary>
    /// Matches the JSON object returned by the server for every request here; success and msg drive
    /// the dialogs, user_info carries the registration data.
    /// </summary>
    [System.Serializable]
    public class vservermsgformat
    {
        public bool success;
        public string msg;
        public User_info user_info;

        [System.Serializable]
        public class User_info
        {
            public string user_id;
            public string mac_address;
            public string user_key;
            public string registration_id;
            public string registration_date;
            public string is_key_blocked;
        }
    }

    [HeaderAttribute("Key-Server")]
    public string ServerHost = "";
#pragma warning disable
    public ContinerClass cc = new ContinerClass();
    public ContinerClass Chr = new ContinerClass();
#pragma warning restore

    /// <summary>
    /// Outer wrapper for the server JSON; responses must have their payload under a field named
    /// ADS_APP for JsonUtility to fill it.
    /// </summary>
    [Serializable]
    public class ContinerClass
    {
        public vs_Control.vservermsgformat ADS_APP;
    }

    string DeregisterURL = "";
    [Header("Sliders")]
    public Scrollbar Scrollbar_H;
    [Header("KEY/MESSAGES")]
    public bool FreeVersion;
    public bool EnableDebug;
    public GameObject vs_Msg_Panel;
    public Text msg_Header;
    public Text msg_Message;

    [HeaderAttribute("KEYMAN")]
    public List<InputField> User_Key;
    public InputField User_Email;

    int vsInternalServer = 0;

    public string ServerURL;
    [HeaderAttribute("Extra task")]
    string User_RegDataRaw;
    public GameObject NotRegistered;
    public GameObject Registered;

    public InputField RegNumber;

    public enum ApplicationState
    {
        FreeVersion,
        Registered
    }

    public static vs_Control My_Instance;

    public Text[] Mac_Address_Holder;

    public void MoveScroll(bool Next)
    {
        // Each call moves the bar by 0.05, so twenty presses cross its full 0 to 1 range.
        Scrollbar_H.value = (Next == true) ? (Scrollbar_H.value + .05f) : (Scrollbar_H.value - .05f);
    }

    public void ShowResult(int Code, string CustomMessage = "")
    {
        // A missing "lang" preference reads as 0, so the first list is used unless a non-zero
        // language was saved.
        if (PlayerPrefs.GetInt("lang") == 0)
        {
            foreach (var res in vsMessageRecord)
            {
                // The loop does not stop at a match, so with duplicate codes the last matching
                // entry wins; with no match the panel is left unchanged and not shown.
                if (res.msg_Code == Code)
                {
                    msg_Header.text = res.msg_Header_Text;
                    msg_Header.color = res.msg_Header_Color;
                    msg_Message.text = res.msg_Detail;
                    if (CustomMessage != "")
                        msg_Message.text = CustomMessage;
                    vs_Msg_Panel.SetActive(true);
                }
            }
        }
        else
        {
            foreach (var res in vsMessageRecordG)
            {
                if (res.msg_Code == Code)
                {
                    msg_Header.text = res.msg_Header_Text;
                    msg_Header.color = res.msg_Header_Color;
                    msg_Message.text = res.msg_Detail;
                    if (CustomMessage != "")
                        msg_Message.text = CustomMessage;
                    vs_Msg_Panel.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Builds the key from the User_Key fields in list order, upper-casing each field in place and
    /// joining with hyphens, so fields "ab12" and "cd34" give "AB12-CD34", then stores the local
    /// check outcome in result.
    /// </summary>
    protected void chaviman()
    {
        userEnteredLicenceKeyStr = "";
        foreach (InputField inp in User_Key)
        {
            inp.text = inp.text.ToUpper();
            if (userEnteredLicenceKeyStr == "")
                userEnteredLicenceKeyStr += inp.text;
            else
                userEnteredLicenceKeyStr += "-" + inp.text;
        }
        PkvKeyCheck keyCheck = new PkvKeyCheck();
        KeyByteSet[] keyByteSetArray = new KeyByteSet[2];
        // key byte values are product-specific placeholders
        keyByteSetArray[0] = new KeyByteSet(5, 0, 0, 0);
        keyByteSetArray[1] = new KeyByteSet(9, 0, 0, 0);

        result = keyCheck.CheckKey(userEnteredLicenceKeyStr, keyByteSetArray, 10, null);
    }

    public void OnRegister()
    {
        try
        {
            #region CHECK_CORRECTENESS
            // Order of the checks matters: empty fields give 204, no network gives 404, a key that
            // fails the local check gives 104, and only then is the server contacted.
            if (User_Email.text == "" || User_Key.FindAll(X => X.text == "").Count != 0)
            {
                ShowResult(204);
                return;
            }
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                ShowResult(404);

                return;
            }
            // Reset before the check so a thrown exception cannot leave an earlier KeyGenuineOk in
            // place.
            result = PkvLicenceKeyResult.KeyInvalid;
            chaviman();

            if (result != PkvLicenceKeyResult.KeyGenuineOk)
            {
                ShowResult(104);

                return;
            }
            #endregion CHECK_CORRECTENESS

            StartCoroutine(RegisterKey());
        }
        catch
        {
            ShowResult(404);
        }
    }

    public IEnumerator RegisterKey()
    {
        UnityWebRequest www = UnityWebRequest.Get(MakeRegisterString());
        yield return www.SendWebRequest();
        Debug.Log("#1 Req REg key");
        if (string.IsNullOrEmpty(www.error))
        {
            // The first three bytes of the body are dropped before decoding; a body shorter than
            // three bytes makes GetString throw.
            var serverData = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 3, www.downloadHandler.data.Length - 3);
            cc = JsonUtility.FromJson<ContinerClass>(serverData);
            Debug.Log("@@@@@::__SERVER_RESp ::::" + serverData);
            Debug.Log(JsonUtility.ToJson(cc));

            // On success the server message replaces the 302 detail text, and RegSuccess then
            // reads user_info from the cc just parsed.
            if (cc.ADS_APP.success)
            {
                ShowResult(302, cc.ADS_APP.msg);
                RegSuccess(serverData);
            }
            else
            {
                ShowResult(304, cc.ADS_APP.msg);
            }
        }
        else
        {
            ShowResult(404);
            Debug.Log(("ERROR: " + www.error).ToString());
        }
    }

    private string MakeRegisterString()
    {
        string Mac = GetMACAddress();
        // The e-mail, the full semicolon-joined address string and the hyphenated key built by
        // chaviman are appended unchanged, so chaviman must run first.
        var TempWebsite = ServerURL + "?user_register=1&user_id="+User_Email.text.ToString()+ "&mac_address=" + Mac + "&user_key="+ userEnteredLicenceKeyStr;
        ServerHost = TempWebsite;
        Debug.Log("@@@@@::__SERVER_STRING ::::" + ServerURL + "?user_register=1");
        return TempWebsite;
    }

    /// <summary>
    /// Saving registration_id under Reginfo is what later makes InitProgram and RetriveData treat
    /// the app as registered. The ad and buy singletons must already exist, since each is
    /// dereferenced directly.
    /// </summary>
    public void RegSuccess(string RawData)
    {
        PlayerPrefs.SetString(_APP_REGINFO, cc.ADS_APP.user_info.registration_id);
        RegNumber.text = cc.ADS_APP.user_info.registration_id;
        NotRegistered.SetActive(false);
        Registered.SetActive(true);
        VelsaTra.Manager.myInstance.ads = false;
        VelsaTra.Manager.myInstance.DisableAllAds();
        AdsInformation.Instance.DisableAllAds();
        BuyManager.Instance.DisableAllAds();
        BuyButton.SetActive(false);
        JalNishan.SetActive(false);

        string eventName = ("AppPurchase");
        Analytics.CustomEvent(eventName, new Dictionary<string, object>
                    {
                        { "Data",cc.ADS_APP.user_info.user_key },
                    });
    }

    void Awake()
    {
        // Overrides any ServerURL set in the Inspector, so every request goes to this address.
        ServerURL = "http://licence.example/MA4/premium/api.php";

        My_Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        InitProgram();
        // In free state the coroutines first look for a registration tied to this machine's
        // addresses and, in parallel, re-check any backup id; a registered copy only re-checks its
        // stored id.
        if (PlayerPrefs.GetString(_APP_REGINFO, _APP_FREE_VERSION) == _APP_FREE_VERSION)
        {
            StartCoroutine(RetriveSum());
            StartCoroutine(Checksum());
        }
        else
        {
            StartCoroutine(Checksum());
            BuyButton.SetActive(false);
            JalNishan.SetActive(false);
        }

        foreach (Text mac in Mac_Address_Holder)
        {
            mac.text = "MA." + GetMACAddress();
        }
    }
    
    /// <summary>
    /// Appends each adapter's physical address followed by a semicolon, so two adapters give
    /// "AABB;CCDD;". The string always ends with a separator unless no adapters are found, in which
    /// case it is empty.
    /// </summary>
    public string GetMACAddress()
    {
        System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            System.String sMacAddress = String.Empty;
            foreach (System.Net.NetworkInformation.NetworkInterface adapter in nics)
            {                        
                System.Net.NetworkInformation.IPInterfaceProperties properties = adapter.GetIPProperties();
                  sMacAddress += adapter.GetPhysicalAddress().ToString() + ";";
            }              

        return sMacAddress;
    }

    /// <summary>
    /// Shows one of the two panels from the stored value; in registered state the stored
    /// registration id is shown in RegNumber.
    /// </summary>
    private void InitProgram()
    {
        if (PlayerPrefs.GetString(_APP_REGINFO, _APP_FREE_VERSION) == _APP_FREE_VERSION)
        {
            NotRegistered.SetActive(true);
            Registered.SetActive(false);
        }
        else
        {
            RegNumber.text = PlayerPrefs.GetString(_APP_REGINFO, _APP_FREE_VERSION);
            NotRegistered.SetActive(false);
            Registered.SetActive(true);
        }
    }

    public IEnumerator Checksum()
    {
        WWW www = new WWW(MakeCheckString());
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            var serverData = System.Text.Encoding.UTF8.GetString(www.bytes, 3, www.bytes.Length - 3);
            Chr = JsonUtility.FromJson<ContinerClass>(serverData);
            string vs = JsonUtility.ToJson(Chr);
            // A reply that is not exactly the blocked message counts as valid; if the local value
            // was cleared earlier, the backup id is copied back and the panels are refreshed.
            if (Chr.ADS_APP.msg != _KEY_IS_BLOCKED) 
            {
                string vsLocalReg = PlayerPrefs.GetString(_APP_REGINFO, _APP_FREE_VERSION);
                Debug.Log("VSKEYS : Normal Key");
                string reghold = PlayerPrefs.GetString(_APP_BKP_REGINFO, _APP_FREE_VERSION);

                if (vsLocalReg == _APP_FREE_VERSION)
                {
                    PlayerPrefs.SetString(_APP_REGINFO, reghold);
                    InitProgram();
                }
            }
            else if (Chr.ADS_APP.msg == _KEY_IS_BLOCKED)
            {
                // The current id is kept in the backup key before being reset to the free marker,
                // so a later unblocked check can restore it.
                string regdata = PlayerPrefs.GetString(_APP_REGINFO, _APP_FREE_VERSION);
                PlayerPrefs.SetString(_APP_BKP_REGINFO, regdata);

                PlayerPrefs.SetString(_APP_REGINFO, _APP_FREE_VERSION);
                PlayerPrefs.Save();
                // AllowQuit is set on the manager before Application.Quit so the quit proceeds.
                VelsaTra.Manager.myInstance.AllowQuit = true;
                Application.Quit();
                Debug.Log("VSKEYS Key error");

                InitProgram();
            }
        }
        else
        {
            Debug.Log(("ERROR: " + www.error).ToString());
        }
    }

    private string MakeCheckString()
    {
        // Falls back to the backup id when no registration is stored, and to the literal "null"
        // when neither exists.
        string vsLocalReg = PlayerPrefs.GetString(_APP_REGINFO, _APP_FREE_VERSION);
        if (vsLocalReg == _APP_FREE_VERSION)
        {
            vsLocalReg = PlayerPrefs.GetString(_APP_BKP_REGINFO, "null");
        }
        var TempWebsite = ServerURL + "?user_registration_check=1&registration_id=" + vsLocalReg;
        ServerHost = TempWebsite;
        return TempWebsite;
    }

    public IEnumerator RetriveSum()
    {
        var ru = GetMACAddress();
        // Split on the trailing separator yields an empty last entry, and the whole string is
        // appended, so "AABB;CCDD;" becomes "AABB", "CCDD", "", "AABB;CCDD;".
        var li = ru.Split(';').ToList();
        li.Add(GetMACAddress());
        foreach (var item in li)
        {
            WWW www = new WWW(MakeMkeString(item));
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                var serverData = System.Text.Encoding.UTF8.GetString(www.bytes, 3, www.bytes.Length - 3);
                cc = JsonUtility.FromJson<ContinerClass>(serverData);
                Debug.Log(serverData);
                JsonUtility.ToJson(cc);
                // A non-empty registration id means the server already knows this machine, so it
                // is registered locally without a key being typed.
                if (cc.ADS_APP.user_info.registration_id != "")
                {
                    RegSuccess("");
                    InitProgram();
                    break;
                }
                else if (!cc.ADS_APP.success)
                {
                    WWW www1 = new WWW(MakeMkeString1());
                    yield return www1;
                    if (string.IsNullOrEmpty(www1.error))
                    {
                        var serverData1 = System.Text.Encoding.UTF8.GetString(www1.bytes, 3, www1.bytes.Length - 3);
                        cc = JsonUtility.FromJson<ContinerClass>(serverData1);
                        Debug.Log(serverData);
                        if (cc.ADS_APP.user_info.registration_id != "")
                        {
                            RegSuccess("");
                            InitProgram();
                            break;
                        }
                    }
                }
            }
            else
            {
                Debug.Log(("ERROR: " + www.error).ToString());
            }
            // The loop body ends here in every case, so only the first entry of the list is
            // requested.
            break;
        }
    }

    public IEnumerator UpdateMac()
    {
        Debug.Log("UPDATE MAC ----called");
        WWW www = new WWW(MakeCheckString());
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            var serverData = System.Text.Encoding.UTF8.GetString(www.bytes, 3, www.bytes.Length - 3);
            ContinerClass tempCC = JsonUtility.FromJson<ContinerClass>(serverData);
            Debug.Log("Checking For MacAddress Update!!");
            // Compares the server's stored value with the full semicolon-joined string from
            // GetMACAddress, so any change in the adapter set counts as different and triggers an
            // update request.
            if (tempCC.ADS_APP.user_info.mac_address != GetMACAddress())
            {
                Debug.Log("different Mac Found For MacAddress Update!!");
                WWW UpdateMAC = new WWW(MakeUpdateMacString());
                yield return UpdateMAC;
                if (string.IsNullOrEmpty(UpdateMAC.error))
                {
                    Debug.Log("Mac Address Updated");
                }
            }
            else
            {
                Debug.Log("Mac Address Found ok!");
            }
        }
        else
        {
            Debug.Log("ERROR: " + www.error);
        }
    }

    /// <summary>
    /// Three lookup URLs share one query: the device's unique identifier, a given value, or the
    /// full address string.
    /// </summary>
    private string MakeMkeString()
    {
        var TempWebsite = ServerURL + "?user_mac_address_check=1&mac_address=" + SystemInfo.deviceUniqueIdentifier;
        ServerHost = TempWebsite;
        return TempWebsite;
    }
    private string MakeMkeString(string dataa)
    {
        var TempWebsite = ServerURL + "?user_mac_address_check=1&mac_address=" + dataa;
        ServerHost = TempWebsite;
        return TempWebsite;
    }
    private string MakeMkeString1()
    {
        var TempWebsite = ServerURL + "?user_mac_address_check=1&mac_address=" + GetMACAddress();
        ServerHost = TempWebsite;
        return TempWebsite;
    }
    private string MakeUpdateMacString()
    {
        var TempWebsite = ServerURL + "?user_mac_address_update=1&mac_address=" + GetMACAddress() + "&registration_id=" + PlayerPrefs.GetString(_APP_REGINFO, _APP_FREE_VERSION);
        ServerHost = TempWebsite;
        return TempWebsite;
    }

    void LateUpdate()
    {
        // Both keys must be held at once to show the Reset object.
        if (Input.GetKey(KeyCode.C) && Input.GetKey(KeyCode.Delete))
        {
            Reset.SetActive(true);
        }
    }

    public GameObject Reset;

    /// <summary>
    /// Any stored value other than the free marker counts as registered.
    /// </summary>
    public ApplicationState RetriveData()
    {
        if (PlayerPrefs.GetString(_APP_REGINFO, _APP_FREE_VERSION) == _APP_FREE_VERSION)
            return ApplicationState.FreeVersion;
        else
            return ApplicationState.Registered;
    }

    [Header("Social Media")]
    int ShareID;
    public void shareFB()
    {
        Application.OpenURL("https://www.facebook.com/sharer/sharer.php?u=" + System.Uri.EscapeUriString("https://www.vendor.example/mug-animator-download/"));

        Analytics.CustomEvent("Share", new Dictionary<string, object>
                    {
                        { "Data",SystemInfo.deviceUniqueIdentifier },
                        { "Domain","Facebook" }
         });
        ShareID = 1;
    }
    public void shareTW()
    {
        Application.OpenURL("http://twitter.com/home?status=" + System.Uri.EscapeUriString("https://www.vendor.example/mug-animator-download/"));
        ShareID = 2;

        Analytics.CustomEvent("Share", new Dictionary<string, object>
                    {
                        { "Data",SystemInfo.deviceUniqueIdentifier },
                        { "Domain","Twitter" }
         });
    }

    public void SupportEmail()
    {
        var email = "support@vendor.example";
        var subject = MyEscapeURL("Mug Animator V6 Support");
        var body = MyEscapeURL("");
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
        ShareID = 3;

        Analytics.CustomEvent("Support", new Dictionary<string, object>
                    {
                        { "Data",SystemInfo.deviceUniqueIdentifier },
                        { "Via","Email" }
        });
    }

    string MyEscapeURL(string url)
    {
        // EscapeURL turns spaces into "+", which mail clients keep literally, so they become
        // "%20": "a b" ends as "a%20b".
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    public void ContactUSFB()
    {
        Application.OpenURL("https://www.facebook.com/VendorSupportPage/?ref=content_filter");
        Analytics.CustomEvent("Support", new Dictionary<string, object>
                    {
                        { "Data",SystemInfo.deviceUniqueIdentifier },
                        { "Via","Facebook" }
         });
    }
    public void ContactUSTW()
    {
        Application.OpenURL("https://mobile.twitter.com/VendorSupportPage");
        Analytics.CustomEvent("Support", new Dictionary<string, object>
                    {
                        { "Data",SystemInfo.deviceUniqueIdentifier },
                        { "Via","Twitter" }
         });
    }

    public void OnBuy()
    {
        BuyManager.Instance.OpenPayPal();

        Analytics.CustomEvent("OnBuy", new Dictionary<string, object>
                    {
                        { "Data",SystemInfo.deviceUniqueIdentifier },
                        { "Time",System.DateTime.Now.ToLongDateString() }
         });
    }

    public GameObject BuyButton, JalNishan;

    public void ClearRest()
    {
        // Removes every preference, including the registration and its backup, before quitting.
        PlayerPrefs.DeleteAll();
        Application.Quit();
    }
    public void ClearLiceane()
    {
        string regInfo = PlayerPrefs.GetString(_APP_REGINFO);
        // Proceeds only when online and when the stored value differs from the free marker.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ShowResult(404);
            return;
        }
        if (regInfo != null)
            if (regInfo != _FREEVERSION)
            {
                
                StartCoroutine(ClearLiceanceWeb(regInfo));
            }
    }
    public IEnumerator ClearLiceanceWeb(string regid)
    {
        DeregisterURL = ServerURL + "?deregister=1&registration_id=" + regid;
        Debug.Log("Dereg URL "+ DeregisterURL);
        WWW www = new WWW(DeregisterURL);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            var serverData = System.Text.Encoding.UTF8.GetString(www.bytes, 3, www.bytes.Length - 3);
            cc = JsonUtility.FromJson<ContinerClass>(serverData);

            if (cc.ADS_APP.success)
            {
                // On success all preferences are wiped, the message is shown for three seconds,
                // and the app then quits.
                PlayerPrefs.DeleteAll();
                ShowResult(302, "Liceanse Removed!");
                yield return new WaitForSeconds(3f);
                Application.Quit();
            }
            else
            {
                ShowResult(304, cc.ADS_APP.msg);
                Debug.Log("ERROR: " + cc.ADS_APP.msg);
            }
        }
        else
        {
            ShowResult(404);
            Debug.Log("ERROR: " + www.error);
        }
    }
}
