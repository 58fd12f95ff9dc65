// Plays Unity's part for the registration screen: builds the scene's objects, runs frames and turns
// each typed line into the click, keys or text that a user gives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Builds the scene, runs frames until the startup coroutines end, then handles one console
    /// line per pass until input ends or Application.Quit sets UnityHost.quit.
    /// </summary>
    public static void Main()
    {
        vs_Control control = Build();
        Run();
        string line;
        while (!UnityHost.quit && (line = Console.ReadLine()) != null)
            Do(control, line);
    }

    /// <summary>
    /// Restart comes first so that a second Build, as one test does, starts without the previous
    /// scene's behaviours, coroutines, held keys or preferences. Each Add runs the new component's
    /// Awake at once, before the fields below are set; they only have to be in place before the
    /// first Frame calls Start.
    /// </summary>
    public static vs_Control Build()
    {
        UnityHost.Restart();
        // Tagged so that Camera.main finds this camera; a test expects the screen camera to take
        // this background colour.
        GameObject mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
        mainCamera.AddComponent<Camera>().backgroundColor = new Color(0.19f, 0.3f, 0.47f);
        GameObject screen = new GameObject("Registration screen");
        Add<Camera>(screen, "Screen camera");
        screen.AddComponent<vs_internal>();
        // EventSystem's Awake sets EventSystem.current, which the select and text commands in Do
        // read.
        new GameObject("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<UIInputTab>();

        vs_Control control = Add<vs_Control>(screen, "Registration");
        control.Scrollbar_H = Add<Scrollbar>(screen, "Scrollbar");
        control.vs_Msg_Panel = Make(screen, "Message panel");
        control.vs_Msg_Panel.SetActive(false);
        control.msg_Header = Add<Text>(control.vs_Msg_Panel, "Message header");
        control.msg_Message = Add<Text>(control.vs_Msg_Panel, "Message detail");
        control.User_Email = Add<InputField>(screen, "email");
        control.User_Key = Enumerable.Range(1, 8).Select(i => Add<InputField>(screen, "key" + i)).ToList();
        // Chains the fields downward, from email to key1 and on to key8; key8 gets no
        // selectOnDown, so moving down from it finds nothing.
        Selectable above = control.User_Email;
        foreach (InputField key in control.User_Key)
        {
            // Text longer than four characters is cut by the InputField setter, so typing 01234
            // keeps 0123.
            key.characterLimit = 4;
            above.navigation = new Navigation { selectOnDown = key };
            above = key;
        }
        control.NotRegistered = Make(screen, "NotRegistered");
        control.NotRegistered.SetActive(false);
        control.Registered = Make(screen, "Registered");
        control.Registered.SetActive(false);
        control.RegNumber = Add<InputField>(control.Registered, "Registration number");
        control.Mac_Address_Holder = new[] { Add<Text>(control.NotRegistered, "MAC address"), Add<Text>(control.Registered, "Registered MAC address") };
        control.Reset = Make(screen, "Reset panel");
        control.Reset.SetActive(false);
        control.BuyButton = Make(screen, "Buy button");
        control.JalNishan = Make(screen, "JalNishan");
        control.vsMessageRecord = Messages(
            "Invalid key", "The licence key is not valid. Check it and try again.",
            "Missing details", "Enter your email address and all eight key fields.",
            "Registered", "Thank you for registering.",
            "Refused", "The licence server refused the request.",
            "No connection", "The licence server could not be reached. Check your internet connection.");
        control.vsMessageRecordG = Messages(
            "Ungültiger Schlüssel", "Der Lizenzschlüssel ist ungültig. Bitte prüfen und erneut versuchen.",
            "Angaben fehlen", "Bitte die E-Mail-Adresse und alle acht Schlüsselfelder ausfüllen.",
            "Registriert", "Vielen Dank für die Registrierung.",
            "Abgelehnt", "Der Lizenzserver hat die Anfrage abgelehnt.",
            "Keine Verbindung", "Der Lizenzserver ist nicht erreichbar. Bitte die Internetverbindung prüfen.");

        Add<VelsaTra.Manager>(screen, "Manager").Ads = new[] { Make(screen, "Ad banner") };
        Add<AdsInformation>(screen, "Ads information").Ads = new[] { Make(screen, "Ad information") };
        Add<BuyManager>(screen, "Buy manager").Offers = new[] { Make(screen, "Buy offer") };
        return control;
    }

    static GameObject Make(GameObject parent, string name)
    {
        GameObject made = new GameObject(name);
        made.transform.SetParent(parent.transform);
        return made;
    }

    static T Add<T>(GameObject parent, string name) where T : Component => Make(parent, name).AddComponent<T>();

    static List<vs_Control.vsMessages> Messages(params string[] texts)
    {
        // Pairs the ten texts with the five codes by index: code i takes texts[2i] as header and
        // texts[2i+1] as detail, so 204 gets the second pair. Fewer than ten texts throws when
        // ToList runs.
        int[] codes = { 104, 204, 302, 304, 404 };
        Color[] colours = { new Color(0.8f, 0.1f, 0.1f), new Color(0.9f, 0.6f, 0.1f), new Color(0.1f, 0.6f, 0.2f), new Color(0.8f, 0.1f, 0.1f), new Color(0.8f, 0.1f, 0.1f) };
        return codes.Select((code, i) => new vs_Control.vsMessages { msg_Code = code, msg_Header_Text = texts[2 * i], msg_Header_Color = colours[i], msg_Detail = texts[2 * i + 1] }).ToList();
    }

    /// <summary>
    /// Keys parsed from the line are not pressed here but passed to Run, so they are held for
    /// exactly one frame.
    /// </summary>
    public static void Do(vs_Control control, string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        KeyCode[] keys = { };
        try
        {
            switch (words.FirstOrDefault())
            {
                case "click":
                    // Finds a public vs_Control method by name and converts each later word to the
                    // matching parameter type, so click MoveScroll true passes the bool true. Zip
                    // stops at the shorter list, so too few words make Invoke throw, and an
                    // unknown name throws too; both are caught below.
                    var method = typeof(vs_Control).GetMethod(words[1]);
                    object[] arguments = method.GetParameters().Zip(words.Skip(2), (p, word) => Convert.ChangeType(word, p.ParameterType)).ToArray();
                    if (method.Invoke(control, arguments) is IEnumerator routine)
                        control.StartCoroutine(routine);
                    break;
                case "key":
                    // Every listed key is held in the same frame, so key C Delete presses both
                    // together.
                    keys = words.Skip(1).Select(Enum.Parse<KeyCode>).ToArray();
                    break;
                case "select":
                    // Matches the object name among key1 to key8 and email; no match makes First
                    // throw.
                    control.User_Key.Append(control.User_Email).First(f => f.gameObject.name == words[1]).OnPointerClick(new PointerEventData(EventSystem.current));
                    break;
                case "lang":
                    PlayerPrefs.SetInt("lang", int.Parse(words[1]));
                    break;
                default:
                    // Any other line, spaces included, is appended to the selected field.
                    InputField field = EventSystem.current.currentSelectedGameObject?.GetComponent<InputField>();
                    if (field != null)
                        field.text += line;
                    break;
            }
        }
        catch (Exception e)
        {
            // Invoke wraps the method's own exception, so the inner message is the one shown.
            Console.WriteLine("Cannot do '" + line + "': " + (e.InnerException ?? e).Message);
        }
        Run(keys);
    }

    /// <summary>
    /// The keyed frame is always followed by at least one empty frame, which releases the keys so
    /// that the next key command counts as a new press; frames then repeat every 10 ms while any
    /// coroutine is pending.
    /// </summary>
    public static void Run(params KeyCode[] keys)
    {
        UnityHost.Frame(keys);
        do
        {
            Thread.Sleep(10);
            UnityHost.Frame();
        }
        while (UnityHost.Busy && !UnityHost.quit);
    }
}
