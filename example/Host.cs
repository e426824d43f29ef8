// The host: plays the Unity engine's part for the tour's scripts. It builds each scene with the
// objects and inspector values that the scripts look up, presses buttons read from standard input,
// and runs the player loop after each.
using System;
using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary>The licence service and narration file server, from TOUR_SERVER.</summary>
    public static string server = Environment.GetEnvironmentVariable("TOUR_SERVER") ?? "http://127.0.0.1:5080";

    /// <summary>
    /// Runs before Main, so PlayerLoop.Open always has a builder, which then picks the objects to
    /// make by scene name.
    /// </summary>
    static Host()
    {
        PlayerLoop.builder = Build;
    }

    public static void Main(string[] args)
    {
        // Makes Application.Quit end the process, whether it is called at the end of input or by a
        // script.
        Application.quitting += () => Environment.Exit(0);
        // With no argument the first scene is Languages, as if the line "scene Languages" had been
        // read.
        Do("scene " + (args.Length > 0 ? args[0] : "Languages"));
        // Reads one command per line until end of input, and each waits for the player loop to go
        // idle before the next line is read.
        for (string line; (line = Console.ReadLine()) != null;) Do(line);
        Application.Quit();
    }

    /// <summary>
    /// Carries out one line: "scene NAME", "type FIELD TEXT", "tick FIELD", or "METHOD [ARG...]"
    /// pressed on the first behaviour that has it; then runs the player loop until no coroutine waits.
    /// </summary>
    public static void Do(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // Gathered before the command runs and with inactive objects included, so a method on a
        // behaviour in a hidden object can still be pressed; a "scene" line never uses this list.
        var behaviours = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(true);
        try
        {
            switch (words[0])
            {
                case "scene":
                    PlayerLoop.Open(words[1]);
                    break;
                case "type":
                    Field<InputField>(behaviours, words[1]).text = string.Join(' ', words.Skip(2));
                    break;
                case "tick":
                    var toggle = Field<Toggle>(behaviours, words[1]);
                    toggle.isOn = !toggle.isOn;
                    break;
                default:
                    // Looks for a public method of that name on each behaviour in turn; if none
                    // has it, First throws and the line is reported below.
                    var behaviour = behaviours.First(b => b.GetType().GetMethod(words[0]) != null);
                    var method = behaviour.GetType().GetMethod(words[0]);
                    // Each parameter takes the next word, converted to its type: "closeUpPC 5"
                    // calls closeUpPC with the int 5, missing words throw, and extra words are
                    // ignored.
                    method.Invoke(behaviour, method.GetParameters()
                        .Select((p, i) => Convert.ChangeType(words[i + 1], p.ParameterType)).ToArray());
                    break;
            }
        }
        catch (Exception e)
        {
            // Invoke wraps a method's own exception in one whose InnerException holds it, so the
            // script's message is printed rather than the wrapper's.
            Console.WriteLine("can't do '" + line + "': " + (e.InnerException ?? e).Message);
        }
        // Runs even after a failed command; after "scene" it also gives the new scene its first
        // frame, where Start is sent.
        PlayerLoop.RunUntilIdle();
    }

    /// <summary>
    /// Takes the first behaviour with a public field of that name that holds a T; null fields and
    /// fields of other types are passed over, and no match throws.
    /// </summary>
    static T Field<T>(MonoBehaviour[] behaviours, string name) =>
        behaviours.Select(b => b.GetType().GetField(name)?.GetValue(b)).OfType<T>().First();

    static void Build(string scene)
    {
        // Languages and 2_Menu build the same objects and differ only in MenuLanguages.Intro.
        if (scene == "Login") BuildLogin();
        else if (scene == "Languages" || scene == "2_Menu") BuildLanguages(scene == "Languages");
        else if (scene == "4_HotSpot") BuildHotSpot();
        else Console.WriteLine("no scene " + scene);
    }

    static void BuildLogin()
    {
        var login = Add<MenuLogin>("MenuLogin");
        login.loginURL = server + "/api/licenses/voucher";
        login.mailInput = Add<InputField>("mailInput");
        login.passwordInput = Add<InputField>("passwordInput");
        login.userInput = Add<InputField>("userInput");
        login.dialogLogin = Make("dialogLogin");
        login.dialogOK = Make("dialogOK", false);
        login.dialogOkLimited = Make("dialogOkLimited", false);
        // Index 3 puts the localized Text on the panel's child 3, while child 4 gets a plain Text.
        login.dialogError = Dialog("dialogError", 3);
        login.paswordError = Make("paswordError", false);
        login.termsAndConditions = Add<Toggle>("termsAndConditions");
        login.CustomLogo = Add<CustomLogo>("CustomLogo");
        login.CustomLogo.gameObject.AddComponent<Image>();
    }

    static void BuildLanguages(bool intro)
    {
        var menu = Add<MenuLanguages>("MenuLanguages");
        menu.baseURL = server + "/Kos/";
        menu.Spinner = new Texture { name = "Spinner", width = 128, height = 128 };
        menu.languageSelect = Make("languageSelect");
        // The downloading dialog localizes child 4 instead, which leaves child 3 a plain Text.
        menu.downloadingDialog = Dialog("downloadingDialog", 4);
        menu.progressLabel = Add<Text>("progressLabel").gameObject;
        menu.dialogError = Dialog("dialogError", 3);
        menu.downloadText = Add<Text>("downloadText");
        menu.continueButton = Add<Button>("continueButton");
        menu.continueButton.interactable = false;
        menu.rectComponent = Add<RectTransform>("progress");
        menu.rectComponent.gameObject.AddComponent<Image>();
        menu.Intro = intro;
        menu.introHotSpot = 1;
    }

    static void BuildHotSpot()
    {
        var hotSpot = Add<MenuHotSpot>("MenuHotSpot");
        hotSpot.skybox = Make("skybox");
        hotSpot.mainCamera = Make("mainCamera");
        hotSpot.mainCamera.AddComponent<GyroscopicTouchCamera>();
        hotSpot.mainCamera.AddComponent<insides>();
        // The fade texture is named Fade, the name the tests look for among the drawn textures.
        hotSpot.mainCamera.AddComponent<FadeCamera>().fadeTexture = new Texture { name = "Fade" };
        hotSpot.sphereRender = Add<MeshRenderer>("sphereRender").gameObject;
        hotSpot.audioObj = Add<AudioSource>("audioObj").gameObject;
        hotSpot.audioButton = MediaButton("audioButton");
        hotSpot.mediaButton = MediaButton("mediaButton");
        hotSpot.MediaPause = new Sprite { name = "MediaPause" };
        hotSpot.MediaPlay = new Sprite { name = "MediaPlay" };
        // Named environment 1 to 13 in order, so environments[i - 1] is environment i.
        hotSpot.environments = Enumerable.Range(1, 13).Select(i => Make("environment " + i)).ToArray();
        hotSpot.Spinner = new Texture { name = "Spinner", width = 128, height = 128 };
    }

    /// <summary>
    /// The new GameObject adds itself to PlayerLoop.objects, so objects made while a builder runs
    /// belong to the scene that Open has just reset.
    /// </summary>
    static GameObject Make(string name, bool active = true, GameObject parent = null)
    {
        var o = new GameObject(name);
        o.SetActive(active);
        if (parent != null) o.transform.SetParent(parent.transform);
        return o;
    }

    static T Add<T>(string name) where T : Component, new() => Make(name).AddComponent<T>();

    /// <summary>A hidden dialog whose child 0 holds children 0..4, 3 and 4 with a Text, the one
    /// named with a UILocalization too.</summary>
    static GameObject Dialog(string name, int localized)
    {
        var dialog = Make(name, false);
        var panel = Make(name + " panel", true, dialog);
        for (int i = 0; i < 5; i++)
        {
            var child = Make(name + " " + i, true, panel);
            if (i >= 3) child.AddComponent<Text>();
            if (i == localized) child.AddComponent<UILocalization>();
        }
        return dialog;
    }

    /// <summary>A button with children 0..2: 1 the icon Image, 2 the locked overlay.</summary>
    static GameObject MediaButton(string name)
    {
        var button = Add<Button>(name).gameObject;
        // Children are made in order, so GetChild(1) is the second one, the icon, and child 2 is
        // left bare.
        for (int i = 0; i < 3; i++) Make(name + " " + i, true, button);
        button.transform.GetChild(1).gameObject.AddComponent<Image>();
        return button;
    }
}
