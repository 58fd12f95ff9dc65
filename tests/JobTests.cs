/*
 * Drives the registration screen through Program's scene and line commands under xUnit, checking
 * object state and the console text that the stubs print. A loopback licence server is started
 * once for the class and set as the default HttpClient proxy, so the scripts' web requests reach
 * it and get its refusals. The constructor captures console output and builds a fresh scene for
 * each test; tests run one at a time because the host's state, preferences and console are static.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// Started once for the class on a free loopback port; the WebProxy points at it.
    /// </summary>
    static readonly WebProxy licenceServer = StartLicenceServer();
    readonly StringWriter screen = new StringWriter();
    readonly vs_Control control;

    public JobTests()
    {
        // Reset for every test because one test replaces the proxy with a port that has no
        // listener.
        HttpClient.DefaultProxy = licenceServer;
        // Redirected before Build so that startup output is captured too.
        Console.SetOut(screen);
        control = Program.Build();
        // Lets the startup coroutines finish, so each test starts from a settled screen.
        Program.Run();
    }

    static WebProxy StartLicenceServer()
    {
        int port = FreePort();
        LicenceServer.Start(port);
        return new WebProxy("http://127.0.0.1:" + port);
    }

    static int FreePort()
    {
        // Port 0 makes the system pick an unused port, which is read back and released; one test
        // also uses this to get a port with nothing listening.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Each line is one Program.Do call, which runs frames until coroutines end, so results can be
    /// checked right after.
    /// </summary>
    void Type(params string[] lines)
    {
        foreach (string line in lines)
            Program.Do(control, line);
    }

    void AssertShown(int code, string detail = null, bool german = false)
    {
        // Finds the record for the code in the English or German list; a detail argument replaces
        // the record's detail where the server's own text is expected.
        vs_Control.vsMessages record = (german ? control.vsMessageRecordG : control.vsMessageRecord).Find(m => m.msg_Code == code);
        Assert.True(control.vs_Msg_Panel.activeSelf);
        Assert.Equal(record.msg_Header_Text, control.msg_Header.text);
        Assert.Equal(record.msg_Header_Color, control.msg_Header.color);
        Assert.Equal(detail ?? record.msg_Detail, control.msg_Message.text);
    }

    [Fact]
    public void StartUp_ShowsTheFreeVersionWithTheMacAndReadsTheServersRefusals()
    {
        Assert.True(control.NotRegistered.activeSelf);
        Assert.False(control.Registered.activeSelf);
        Assert.All(control.Mac_Address_Holder, mac => Assert.Equal("MA." + control.GetMACAddress(), mac.text));
        Assert.False(control.cc.ADS_APP.success);
        Assert.NotNull(control.Chr.ADS_APP);
        Assert.Equal(vs_Control._APP_FREE_VERSION, PlayerPrefs.GetString(vs_Control._APP_REGINFO));
        Assert.True(control.BuyButton.activeSelf);
    }

    [Fact]
    public void Register_ShowsMissingFieldsThenNoNetworkThenAnInvalidKey()
    {
        // An email alone, with the key fields empty, gives the missing-details code 204.
        Type("select email", "user@mail.example", "click OnRegister");
        AssertShown(204);
        // Each Tab moves the selection one field down, starting from email, so group n is typed
        // into key n.
        foreach (string group in new[] { "0123", "4567", "89ab", "cdef", "0123", "4567", "89ab", "cdef" })
            Type("key Tab", group);
        // With reachability forced to NotReachable, registering gives 404; once the network is
        // reported up again, the key is rejected with 104.
        Application.internetReachability = NetworkReachability.NotReachable;
        Type("click OnRegister");
        AssertShown(404);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Type("click OnRegister");
        AssertShown(104);
        // The lowercase groups typed above are expected back in upper case.
        Assert.Equal("0123-4567-89AB-CDEF-0123-4567-89AB-CDEF", string.Join("-", control.User_Key.ConvertAll(k => k.text)));
    }

    [Fact]
    public void Messages_FollowTheLanguageAndTakeACustomText()
    {
        control.ShowResult(302);
        AssertShown(302);
        // lang 1 switches ShowResult to the German list; a second argument replaces the detail
        // text.
        Type("lang 1");
        control.ShowResult(302);
        AssertShown(302, german: true);
        control.ShowResult(304, "Vom Server abgelehnt");
        AssertShown(304, "Vom Server abgelehnt", german: true);
    }

    [Fact]
    public void Tab_SelectsTheFieldBelowWithItsCaretAndStopsAtTheLast()
    {
        // Tab moves both the selection and the focus from email to key1; from key8, which has
        // nothing below, the selection stays.
        Type("select email", "key Tab");
        Assert.Same(control.User_Key[0].gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.True(control.User_Key[0].isFocused);
        Assert.False(control.User_Email.isFocused);
        Type("select key8", "key Tab");
        Assert.Same(control.User_Key[7].gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void ScreenCamera_TakesTheMainBackgroundAndANewerScreenDestroysTheOlder()
    {
        vs_internal older = vs_internal.instance;
        Assert.Equal(Camera.main.backgroundColor, older.GetComponentInChildren<Camera>().backgroundColor);
        // After a second Build the test expects the older screen's GameObject to be destroyed, so
        // it converts to false, and instance to point at the new screen.
        Program.Build();
        Assert.False(older.gameObject);
        Assert.NotSame(older, vs_internal.instance);
    }

    [Fact]
    public void Scroll_MovesByAStepEitherWay()
    {
        control.Scrollbar_H.value = 0.5f;
        // Each click moves by 0.05: 0.5 goes to 0.55, then twice back to 0.45, compared to three
        // decimals.
        Type("click MoveScroll true");
        Assert.Equal(0.55f, control.Scrollbar_H.value, 3);
        Type("click MoveScroll false", "click MoveScroll false");
        Assert.Equal(0.45f, control.Scrollbar_H.value, 3);
    }

    [Fact]
    public void Reset_ShowsOnCAndDeleteAndClearsThePreferencesAndQuits()
    {
        // C alone shows no reset panel, while C and Delete held in one frame do. ClearRest then
        // empties the preferences, so lang reads the default 0, and quits.
        Type("lang 1", "key C");
        Assert.False(control.Reset.activeSelf);
        Type("key C Delete");
        Assert.True(control.Reset.activeSelf);
        Type("click ClearRest");
        Assert.Equal(0, PlayerPrefs.GetInt("lang"));
        Assert.True(UnityHost.quit);
    }

    [Fact]
    public void RemoveLicence_ShowsNoNetworkTheServersRefusalOrNoAnswer()
    {
        // With reachability at NotReachable, ClearLiceane gives 404, yet ClearLiceanceWeb still
        // reaches the server and shows its refusal text under 304. Pointing the proxy at a port
        // with no listener makes the request fail, which gives 404.
        Application.internetReachability = NetworkReachability.NotReachable;
        Type("click ClearLiceane");
        AssertShown(404);
        Type("click ClearLiceanceWeb R-1");
        AssertShown(304, "Deregistration refused: no registration with this id.");
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + FreePort());
        Type("click ClearLiceanceWeb R-1");
        AssertShown(404);
    }

    [Theory]
    [InlineData("shareFB", "https://www.facebook.com/sharer/sharer.php?u=https://www.vendor.example/mug-animator-download/", "Share")]
    [InlineData("shareTW", "http://twitter.com/home?status=https://www.vendor.example/mug-animator-download/", "Share")]
    [InlineData("SupportEmail", "mailto:support@vendor.example?subject=Mug%20Animator%20V6%20Support&body=", "Support")]
    [InlineData("ContactUSFB", "https://www.facebook.com/VendorSupportPage/?ref=content_filter", "Support")]
    [InlineData("ContactUSTW", "https://mobile.twitter.com/VendorSupportPage", "Support")]
    [InlineData("OnBuy", "https://www.paypal.com/cgi-bin/webscr?cmd=_xclick&business=sales%40vendor.example", "OnBuy")]
    public void ShareContactAndBuy_OpenTheLinkAndSendTheEvent(string button, string url, string analyticsEvent)
    {
        Type("click " + button);
        // The newline after the URL makes this match the whole link, not a prefix of it.
        Assert.Contains("Open URL: " + url + Environment.NewLine, screen.ToString());
        Assert.Contains("Analytics event " + analyticsEvent + ": Data=" + SystemInfo.deviceUniqueIdentifier, screen.ToString());
    }

    [Fact]
    public void State_IsTheFreeVersion()
    {
        Assert.Equal(vs_Control.ApplicationState.FreeVersion, control.RetriveData());
    }

    [Fact]
    public void UpdateMac_AsksForTheUpdateWhenTheServersMacDiffers()
    {
        // The server's reply carries an empty MAC, which differs from this machine's, so the
        // update request is sent and the server refuses it.
        Type("click UpdateMac");
        Assert.Contains("different Mac Found For MacAddress Update!!", screen.ToString());
        Assert.Contains("Licence server refused: user_mac_address_update", screen.ToString());
    }
}
