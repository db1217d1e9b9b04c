// The _game scene: game, stage, camera, panels, doc viewer, audio and the Lua environment, whose
// bindings name the components as the scene's Fungus LuaBindings did.
using System.Collections.Generic;
using Fungus;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Makes an empty Sprite that carries only a name; for example, Art("maria_happy") is named
        /// "maria_happy".
        /// </summary>
        static Sprite Art(string name) { return new Sprite { name = name }; }

        static Character Person(string name, Color color)
        {
            // Each character is a root object. Its keys are lowercased with the invariant culture,
            // so "Maria" gives "maria".
            Character c = Add<Character>(Obj(name));
            string key = name.ToLowerInvariant();
            // One portrait and one outline are added per pose in the same order, so Portraits[i]
            // and Outlines[i] pair up. For "Maria" that is maria_neutral and maria_happy, with
            // maria_neutral_outline and maria_happy_outline.
            foreach (string pose in new[] { "neutral", "happy" })
            {
                c.Portraits.Add(Art(key + "_" + pose));
                c.Outlines.Add(Art(key + "_" + pose + "_outline"));
            }
            c.NameColor = color;
            return c;
        }

        static CanvasGroup Panel(string name, Transform parent, bool active = true)
        {
            // A bare CanvasGroup on a new UI object; callers pass active=false for panels that
            // must start hidden.
            return Ui(name, parent, active).AddComponent<CanvasGroup>();
        }

        /// <summary>A dialogue box: name label, text typed by a Writer, continue button and click input.</summary>
        static GameObject Box(string name, out Writer writer, out WriterAudio audio, out DialogInput input, out Button next)
        {
            // The box is a root with its own Canvas, CanvasGroup and GraphicRaycaster, so it
            // renders and takes pointer input apart from other canvases.
            GameObject box = Ui(name);
            box.AddComponent<Canvas>();
            box.AddComponent<CanvasGroup>();
            box.AddComponent<GraphicRaycaster>();
            input = box.AddComponent<DialogInput>();
            audio = box.AddComponent<WriterAudio>();
            // The punch object must be the box's first child, because Game reads it back with
            // GetChild(0). The components added above are not children, so they do not shift that
            // index.
            GameObject punch = Ui(name + "Punch", box.transform);
            // The outline is created before the text and the continue button, so it is the first
            // Image that GetComponentInChildren finds under the punch object; the button's own
            // Image would otherwise come first.
            Ui(name + "Outline", punch.transform).AddComponent<Image>();
            writer = Tmp(name + "Text", punch.transform).gameObject.AddComponent<Writer>();
            // The continue button starts inactive, and Btn receives no listener here; its only
            // listener is added two lines down.
            next = Btn(name + "Continue", punch.transform, "Continue", null, false);
            // The out parameter is copied to a local because a C# lambda cannot capture an out
            // parameter.
            DialogInput clicked = input;
            // A click on the button is passed on as a click on the box's DialogInput, with null in
            // place of the event data.
            next.onClick.AddListener(() => clicked.OnPointerClick(null));
            return box;
        }

        /// <summary>Option, option group and dash templates, under an inactive holder so that their clones are active.</summary>
        static Transform Templates(Transform panel, out GameObject option, out GameObject group, out GameObject dash)
        {
            // The holder is inactive, so templates never show in place. Their own activeSelf stays
            // true, so clones made from them are active.
            Transform templates = Ui("Templates", panel, false).transform;
            option = Btn("Option", templates, "").gameObject;
            option.AddComponent<CanvasGroup>();
            // The first child of a Btn object is the "Text" label, since Btn adds only components
            // before that child. The underliner therefore lands on the label it underlines.
            GAPUnderliner underliner = option.transform.GetChild(0).gameObject.AddComponent<GAPUnderliner>();
            // The true argument is needed because everything under the inactive holder is inactive
            // in the hierarchy, and it would otherwise be skipped.
            underliner.textTarget = option.GetComponentInChildren<TextMeshProUGUI>(true);
            group = Ui("OptionGroup", templates);
            dash = Ui("Dash", templates);
            dash.AddComponent<CanvasGroup>();
            dash.AddComponent<TextMeshProUGUI>().text = "-";
            return templates;
        }

        /// <summary>
        /// Builds the whole game scene in one pass, shared objects first: event system, camera, Lua
        /// environment and game. The panels that take those references come next, and last the Lua
        /// bindings, which need every component to exist already.
        /// </summary>
        static void Game()
        {
            Add<EventSystem>(Obj("EventSystem"));
            GameObject cameraObject = Obj("GameCamera");
            GAPCameraController cameraController = Add<GAPCameraController>(cameraObject);
            // The Camera is read from the controller's object, not added, and is then handed to
            // every stage mark below.
            Camera camera = cameraObject.GetComponent<Camera>();

            GameObject lua = Obj("LuaEnvironment");
            LuaEnvironment env = Add<LuaEnvironment>(lua);
            GAPLuaUtils luaUtils = Add<GAPLuaUtils>(lua);
            luaUtils.LuaEnvironment = env;
            // The custom module names are kept in the order listed.
            luaUtils.CustomModuleNames = new List<string> { "gap_names", "gap_strings", "gap" };
            LuaBindings bindings = Add<LuaBindings>(lua);
            bindings.LuaEnvironment = env;

            GAPGame game = Add<GAPGame>(Obj("GAPGame"));
            game.GAPLuaUtils = luaUtils;
            // The fade overlay starts inactive and fully transparent (alpha 0), on a canvas of its
            // own.
            GameObject overlay = Ui("FadeOverlay", null, false);
            overlay.AddComponent<Canvas>();
            game.FadeOverlay = overlay.AddComponent<CanvasGroup>();
            game.FadeOverlay.alpha = 0;
            game.SavedMessage = Panel("SavedMessage", null, false);
            Tmp("SavedMessageText", game.SavedMessage.transform, "Progress saved");

            // The in-game menu starts inactive. Its buttons are children of the menu object, each
            // wired through Btn to one of the menu's methods.
            GAPInGameMenu inGameMenu = Add<GAPInGameMenu>(Ui("InGameMenu", null, false));
            game.GAPInGameMenu = inGameMenu;
            Transform settings = inGameMenu.transform;
            // Sound loads the clip with Resources.Load and turns playOnAwake off, so the click
            // plays only when started.
            inGameMenu.SettingsButtonSound = Sound(inGameMenu.gameObject, "Audio/menu_click");
            Btn("ResumeGameButton", settings, "Resume game", inGameMenu.Resume);
            Btn("MainMenuButton", settings, "Main menu", inGameMenu.MainMenu);
            Btn("InGameQuitButton", settings, "Quit game", inGameMenu.Quit);
            // The confirm and cancel buttons are children of the warning object, so they show and
            // hide with it.
            inGameMenu.WarningLoseProgress = Ui("WarningLoseProgress", settings);
            Tmp("WarningLoseProgressText", inGameMenu.WarningLoseProgress.transform, "Progress since the last scene will be lost.");
            Btn("ConfirmMainMenuButton", inGameMenu.WarningLoseProgress.transform, "Leave", inGameMenu.ConfirmGotoMainMenu);
            Btn("CancelMainMenuButton", inGameMenu.WarningLoseProgress.transform, "Stay", inGameMenu.DontGotoMainMenu);
            inGameMenu.TrialPeriodExpired = Ui("InGameTrialPeriodExpired", settings, false);
            Tmp("InGameTrialPeriodExpiredText", inGameMenu.TrialPeriodExpired.transform, "The trial period has expired.");

            // Builds two areas, Front and Back. Each has three arrangements, and only DefaultTwo
            // is active in each area because the third Obj argument is true just for it.
            GAPStage stage = Add<GAPStage>(Obj("Stage"));
            stage.BlackDialogRegion = Panel("BlackDialogRegion", null);
            foreach (string areaName in new[] { "Front", "Back" })
            {
                GameObject area = Obj(areaName, stage.transform);
                Add<GAPStageArea>(area);
                foreach (string arrangement in new[] { "DefaultTwo", "DefaultThree", "NightTwo" })
                {
                    GameObject arr = Obj(arrangement, area.transform, arrangement == "DefaultTwo");
                    Add<GAPStageArrangement>(arr);
                    // Offsets and names are indexed together. Arrangements ending in "Two" get
                    // Left at -0.5 and Right at 0.5, while DefaultThree gets Left at -0.6, Centre
                    // at 0 and Right at 0.6.
                    float[] offsets = arrangement.EndsWith("Two") ? new[] { -0.5f, 0.5f } : new[] { -0.6f, 0f, 0.6f };
                    string[] names = arrangement.EndsWith("Two") ? new[] { "Left", "Right" } : new[] { "Left", "Centre", "Right" };
                    for (int i = 0; i < names.Length; i++)
                    {
                        GAPStageMark mark = Add<GAPStageMark>(Obj(names[i], arr.transform));
                        mark.Camera = camera;
                        mark.RelXOffset = offsets[i];
                        // Front marks sort at 10, 11 and 12 and Back marks at 1, 2 and 3, so every
                        // Front mark has a higher sort order than every Back mark.
                        mark.SortOrder = areaName == "Front" ? 10 + i : 1 + i;
                        mark.transform.localPosition = new Vector3(0, -2, 0);
                        // Back marks are scaled to 0.8; Front marks keep a scale of 1.
                        mark.transform.localScale = Vector3.one * (areaName == "Front" ? 1f : 0.8f);
                    }
                }
            }
            // The characters are root objects that this method does not keep a reference to.
            Person("Maria", new Color(0.9f, 0.5f, 0.2f));
            Person("Adam", new Color(0.2f, 0.5f, 0.9f));

            GameObject dialogueBox = Box("Dialogue", out Writer dWriter, out WriterAudio dAudio, out DialogInput dInput, out Button dNext);
            GAPDialogue dialogue = Add<GAPDialogue>(dialogueBox);
            dialogue.Writer = dWriter; dialogue.WriterAudio = dAudio; dialogue.DialogInput = dInput; dialogue.ContinueButton = dNext;
            dialogue.CanvasGroup = dialogueBox.GetComponent<CanvasGroup>();
            // GetChild(0) is the punch object only because Box creates it as the box's first
            // child.
            dialogue.PunchObject = dialogueBox.transform.GetChild(0).gameObject;
            dialogue.OutlineDialogue = dialogue.PunchObject.GetComponentInChildren<Image>();
            // The name panel is added after Box returns, so it becomes child 1 and leaves
            // GetChild(0) pointing at the punch object.
            dialogue.NamePanel = Ui("NamePanel", dialogueBox.transform).AddComponent<Image>();
            dialogue.NameText = Tmp("NameText", dialogue.NamePanel.transform);
            ((RectTransform)dialogueBox.transform).sizeDelta = new Vector2(1920, 300);

            // The narrator box is built like the dialogue box but gets no name panel.
            GameObject narratorBox = Box("Narrator", out Writer nWriter, out WriterAudio nAudio, out DialogInput nInput, out Button nNext);
            GAPNarrator narrator = Add<GAPNarrator>(narratorBox);
            narrator.Writer = nWriter; narrator.WriterAudio = nAudio; narrator.DialogInput = nInput; narrator.ContinueButton = nNext;
            narrator.CanvasGroup = narratorBox.GetComponent<CanvasGroup>();
            narrator.PunchObject = narratorBox.transform.GetChild(0).gameObject;
            narrator.OutlineDialogue = narrator.PunchObject.GetComponentInChildren<Image>();

            GameObject typewriterPanel = Ui("Typewriter");
            GAPTypewriter typewriter = Add<GAPTypewriter>(typewriterPanel);
            typewriter.LuaEnv = env;
            typewriter.TypewriterCanvasGroup = typewriterPanel.AddComponent<CanvasGroup>();
            typewriter.TypewriterContainer = Ui("TypewriterContainer", typewriterPanel.transform);
            // The out arguments write straight into the typewriter's fields, which C# allows for
            // fields passed as out.
            Transform twTemplates = Templates(typewriterPanel.transform, out typewriter.OptionTemplate, out typewriter.OptionGroupTemplate, out typewriter.DashTemplate);
            // The line template is placed in the inactive templates holder beside the option
            // templates, so it is not shown itself.
            typewriter.TextTemplate = Tmp("TypewriterLine", twTemplates).gameObject;
            typewriter.TextTemplate.AddComponent<Writer>();

            GameObject interludePanel = Ui("Interlude");
            GAPInterlude interlude = Add<GAPInterlude>(interludePanel);
            // This DialogInput is added to the interlude panel but is not assigned to any field
            // here.
            interludePanel.AddComponent<DialogInput>();
            interlude.LuaEnv = env;
            interlude.TwineCanvasGroup = interludePanel.AddComponent<CanvasGroup>();
            interlude.TwineContainer = Ui("InterludeContainer", interludePanel.transform);
            Transform ilTemplates = Templates(interludePanel.transform, out interlude.OptionTemplate, out interlude.OptionGroupTemplate, out interlude.DashTemplate);
            interlude.MsgTemplate = Tmp("InterludeMessage", ilTemplates).gameObject;
            interlude.MsgTemplate.AddComponent<CanvasGroup>();

            GAPMenu menu = Add<GAPMenu>(Ui("Menu"));
            menu.LuaEnv = env;
            menu.MenuButtonSound = Sound(menu.gameObject, "Audio/menu_click");
            // Four option buttons are created with empty labels and no listeners, as children of
            // the menu object.
            for (int i = 0; i < 4; i++) Btn("MenuOption" + i, menu.transform, "");

            GAPBlackscreen blackscreen = Add<GAPBlackscreen>(Ui("Blackscreen"));
            blackscreen.BlackscreenCanvasGroup = blackscreen.gameObject.AddComponent<CanvasGroup>();

            GAPDocViewer docViewer = Add<GAPDocViewer>(Ui("DocViewer"));
            docViewer.CanvasGroup = docViewer.GetComponent<CanvasGroup>();
            GAPZoomScrollRect zoom = Add<GAPZoomScrollRect>(Ui("DocScroll", docViewer.transform));
            ((RectTransform)zoom.transform).sizeDelta = new Vector2(1920, 1080);
            // A single RectTransform serves as both docViewer.Content and zoom.content. It is 1000
            // by 1400 inside a 1920 by 1080 scroll area, so it is taller than the view.
            docViewer.Content = (RectTransform)Ui("DocContent", zoom.transform).transform;
            docViewer.Content.sizeDelta = new Vector2(1000, 1400);
            zoom.content = docViewer.Content;
            docViewer.ZoomScroll = zoom;

            GAPAudio audio = Add<GAPAudio>(Obj("Audio"));
            // The list order is fixed: the background track at index 0 and the foreground track at
            // index 1.
            audio.Tracks = new List<GAPAudioTrack> { Add<GAPAudioTrack>(Obj("BackgroundTrack", audio.transform)), Add<GAPAudioTrack>(Obj("ForegroundTrack", audio.transform)) };
            game.GAPAudio = audio;

            // The swipe hint is a child of the camera object, so it moves with the camera.
            game.GAPSwipeHint = Add<GAPSwipeHint>(Obj("SwipeHint", cameraObject.transform));

            // Maps each Lua-side name to its component. These are the global names, such as game,
            // stage and blackscreen, that the level scripts call.
            var bound = new Dictionary<string, Object>
            {
                { "game", game }, { "stage", stage }, { "dialogue", dialogue }, { "narrator", narrator }, { "typewriter", typewriter },
                { "interlude", interlude }, { "menu", menu }, { "blackscreen", blackscreen }, { "docviewer", docViewer },
                { "camera", cameraController }, { "audio", audio },
            };
            // A Dictionary enumerates its Keys and Values in the same order, so each key lands at
            // the same index as its object in the two lists.
            bindings.Keys.AddRange(bound.Keys);
            bindings.Objects.AddRange(bound.Values);
        }
    }
}
