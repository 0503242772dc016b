// Stand-in for the Unity player: builds the scenes Main, Read and Results from their controllers, with the scene data
// no script holds, runs frames on its own clock and takes one typed UI action a line, printing the screen after each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.SimpleLocalization;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using XenStudio.UI;

public static class Player
{
    const string Help = "actions: press <Button> | type <InputField> <text> | pick <Dropdown> <n> | toggle <Toggle> on|off"
        + " | slide <0..1> | escape | select <row> | delete <row> | wait <seconds> | quit";

    static MonoBehaviour _controller;
    static string _cover;

    public static void Main()
    {
        Console.WriteLine(Start());
        string line;
        while (!Engine.Quit && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Act(line));
        }
    }

    public static string Start()
    {
        Engine.Scenes = new Dictionary<string, Action> { ["Main"] = MainScene, ["Read"] = ReadScene, ["Results"] = ResultsScene };
        Engine.Quit = false;
        Engine.LoadScene("Main");
        return Screen();
    }

    public static string Act(string line)
    {
        var words = line.Trim().Split(' ', 3);
        var frames = 1;
        try
        {
            switch (words[0])
            {
                // Unlike a Unity click, which reaches only a shown button, this refuses a press
                // only when the button exists and is hidden, or when the controller has no
                // matching method. A name with no object at all still calls the method.
                case "press" when Find(words[1] + "Button")?.ActiveInHierarchy == false || _controller.GetType().GetMethod(words[1] + "ButtonClicked") == null:
                    Engine.Log.Add("no " + words[1] + " button shown");
                    break;
                case "press":
                    Engine.Call(_controller, words[1] + "ButtonClicked");
                    break;
                case "type":
                    Find(words[1]).GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
                    break;
                case "pick":
                    Find(words[1]).GetComponent<Dropdown>().value = int.Parse(words[2]);
                    break;
                case "toggle":
                    Find(words[1]).GetComponent<Toggle>().isOn = words[2] == "on";
                    break;
                case "slide":
                    Engine.MouseDown = true;
                    Find("AudioProgressSlider").GetComponent<Slider>().value = float.Parse(words[1]);
                    break;
                case "escape":
                    Engine.KeyUp = KeyCode.Escape;
                    break;
                case "select":
                    Rows()[int.Parse(words[1])].OnSelected();
                    break;
                case "delete":
                    Rows()[int.Parse(words[1])].OnDeleted();
                    break;
                case "wait":
                    frames = (int)(float.Parse(words[1]) / Engine.FrameSeconds);
                    break;
                case "quit":
                    Engine.Quit = true;
                    return "";
                default:
                    return Help;
            }
        }
        catch (Exception e) when (e is NullReferenceException || e is IndexOutOfRangeException || e is ArgumentException || e is FormatException)
        {
            return "can't do that here: " + line + "\n" + Help;
        }
        // Unlike Unity, which runs frames without pause, frames run only here. One runs after each
        // action, a wait runs as many whole steps as it covers, and up to 100 run while the engine
        // is busy. A wait shorter than one step runs none unless the engine is busy.
        for (var i = 0; i < frames || Engine.Busy && i < 100; i++)
        {
            Engine.Frame();
        }
        return Screen();
    }

    // Shown panels, buttons, settings and non-empty texts, the grid 11 cells a row, the results list, message boxes and the log.
    public static string Screen()
    {
        var screen = new StringBuilder("== " + Engine.SceneName + " ==\n");
        var cover = Find(_cover);
        // Children of grid cells and result rows are left out here and printed below in their own
        // form. While the cover panel is shown, only it and what lies inside it are listed.
        var shown = Engine.Objects.Where(o => o.ActiveInHierarchy && !Inside(o, p => p.Components.Any(c => c is CellController || c is ResultCellView))
            && (cover?.ActiveInHierarchy != true || o == cover || Inside(o, p => p == cover))).ToList();
        screen.AppendLine("panels: " + string.Join(", ", shown.Where(o => o.name.EndsWith("Panel")).Select(o => o.name)));
        foreach (var o in shown)
        {
            switch (o.Components.FirstOrDefault(c => c is Selectable || c is Text))
            {
                case Button button:
                    screen.AppendLine("[" + o.name + (button.image.overrideSprite != null ? " " + button.image.overrideSprite.name : "") + "]");
                    break;
                case Dropdown dropdown:
                    screen.AppendLine(o.name + ": " + dropdown.captionText.text + " (" + string.Join(" | ", dropdown.options.Select((d, i) => i + " " + d.text)) + ")");
                    break;
                case Toggle toggle:
                    screen.AppendLine(o.name + ": " + (toggle.isOn ? "on" : "off"));
                    break;
                case Slider slider:
                    screen.AppendLine(o.name + ": " + slider.value.ToString("F2"));
                    break;
                case Text text when text.text != "":
                    screen.AppendLine(o.name + ": " + text.text.Replace("\n", " / "));
                    break;
            }
        }
        var cells = Engine.Objects.Where(o => o.ActiveInHierarchy).SelectMany(o => o.Components.OfType<CellController>()).ToList();
        for (var i = 0; i < cells.Count; i++)
        {
            var cue = cells[i].Content.color;
            // Each cell prints its character with r or g when its colour leans red or green,
            // padded to four columns, with a line break after every eleventh cell.
            screen.Append(i == 0 ? "grid, tint " + Hex(cells[i].GetComponent<Image>().color) + ":\n" : "")
                .Append((cells[i].Content.text + (cue.r > cue.g ? "r" : cue.g > cue.r ? "g" : "")).PadRight(4))
                .Append(i % 11 == 10 ? "\n" : "");
        }
        var rows = Rows();
        for (var i = 0; i < rows.Count; i++)
        {
            screen.AppendLine("row " + i + ": " + rows[i].typeText.text + " | " + rows[i].titleText.text + " | " + rows[i].remarksText.text
                + " | " + Hex(rows[i].colorImage.color) + " | " + rows[i].resultText.text.Trim());
        }
        EasyMessageBox.Shown.ForEach(m => screen.AppendLine("message: " + m));
        Engine.Log.ForEach(m => screen.AppendLine("log: " + m));
        EasyMessageBox.Shown.Clear();
        Engine.Log.Clear();
        return screen.ToString();
    }

    // The activation panel covers the whole Main screen.
    static void MainScene()
    {
        Build<MainController>();
        _cover = "ActivationPanel";
        foreach (var key in new[] { "Main.Read", "Main.Find" })
        {
            new GameObject(key).GetComponent<LocalizedTextMeshPro>().LocalizationKey = key;
        }
        Options("LanguageDropdown", "English", "繁體", "简体");
        Wire("UsersDropdown", "SelectUserDropdownChanged");
        Wire("LanguageDropdown", "SelectLanguageDropdownChanged");
        Parent("ActivationPanel", "ActivationCode", "ActivationMessage");
        Parent("SettingsPanel", "VersionMessage", "VersionNumber");
    }

    static void ReadScene()
    {
        Build<ReadController>();
        Options("CharacterDropdown", "0-9", "a-z", "A-Z", "中文");
        Wire("CharacterDropdown", "CharacterChoiceDropdownClicked");
        Wire("HasSpaceToggle", "HasSpaceToggleClicked");
        Wire("HasColorGlassesToggle", "HasColorGlassesToggleClicked");
        var group = Find("ColorToggleGroup").GetComponent<ToggleGroup>();
        Find("WhiteToggle").name = "C0";
        for (var i = 0; i < 7; i++)
        {
            var toggle = (Find("C" + i) ?? new GameObject("C" + i)).GetComponent<Toggle>();
            toggle.Group = group;
            group.Toggles.Add(toggle);
            Wire(toggle.name, "ColorToggleValueChanged");
            Parent("SettingsPanel", toggle.name);
        }
        Parent("SettingsPanel", "HasSpaceToggle", "HasColorGlassesToggle", "CharacterDropdown");
        Parent("PlayPanel", "CellGrid");
        Parent("CompletionPanel", "ResultsText", "RemarksInput", "SaveAndContinueButton");
    }

    static void ResultsScene()
    {
        Build<ResultController>();
        _cover = "ResultDetailsPanel";
        Wire("UsersDropdown", "SelectUserDropdownChanged");
        Wire("AudioProgressSlider", "AudioProgressSliderValueChanged");
        Parent("ResultDetailsPanel", "Title1Text", "Title2Text", "DetailsText", "RemarksInput", "Grid", "ResultAudioPanel");
        Parent("ResultAudioPanel", "AudioProgressSlider", "AudioTimeText", "PlayButton");
        Parent("UserPromptPanel", "PromptInput", "PromptMessage", "PromptWarning");
    }

    static void Build<T>() where T : MonoBehaviour
    {
        _controller = new GameObject(typeof(T).Name).GetComponent<T>();
        _cover = null;
    }

    static GameObject Find(string name) => Engine.Objects.Find(o => o.name == name);

    static void Options(string dropdown, params string[] options)
    {
        var gameObject = Find(dropdown) ?? new GameObject(dropdown);
        gameObject.GetComponent<Dropdown>().options.AddRange(options.Select(o => new Dropdown.OptionData { text = o }));
        gameObject.GetComponent<Dropdown>().RefreshShownValue();
    }

    static void Wire(string name, string handler) =>
        Find(name).GetComponent<Selectable>().Changed = value => Engine.Call(_controller, handler, value);

    static void Parent(string panel, params string[] children)
    {
        foreach (var child in children)
        {
            Find(child).transform.SetParent(Find(panel).transform);
        }
    }

    static bool Inside(GameObject o, Func<GameObject, bool> parent) =>
        o.transform.Parent != null && (parent(o.transform.Parent.gameObject) || Inside(o.transform.Parent.gameObject, parent));

    static List<ResultCellView> Rows() => Engine.Objects.Where(o => o.ActiveInHierarchy).SelectMany(o => o.Components.OfType<ResultCellView>()).ToList();

    static string Hex(Color color)
    {
        Color32 c = color;
        return "#" + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
    }
}
