// The scenes, built in code in the order of the build settings.
using System.Collections.Generic;
using Adapt;
using Adapt.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Each scene name is paired here with the method in this class that builds that scene's
        /// objects in code.
        /// </summary>
        public static void Register()
        {
            SceneManager.Register("_core", Core);
            SceneManager.Register("_menu", Menu);
            SceneManager.Register("_game", Game);
            // LevelScenes is called between the _game and AssessmentEngineDemo registrations, so
            // whatever it registers falls between those two, in keeping with the build-settings
            // order the header names.
            LevelScenes();
            SceneManager.Register("AssessmentEngineDemo", EngineDemo);
        }

        static void Core()
        {
            // The engine object is made first because the debug canvas is parented to it, and the
            // engine component added to it is the one handed to the logger below.
            GameObject engineObject = Obj("AssessmentEngine");
            Ui("DebugCanvas", engineObject.transform).AddComponent<Canvas>();
            AssessmentEngine engine = Add<AssessmentEngine>(engineObject);

            // The session and the logger each get their own root object. The logger is then
            // pointed at this engine and this session, with UseAssessmentEngine switched on.
            GAPSession session = Add<GAPSession>(Obj("GAPSession"));
            GAPEventLogger logger = Add<GAPEventLogger>(Obj("GAPEventLogger"));
            logger.AssessmentEngine = engine;
            logger.UseAssessmentEngine = true;
            logger.Session = session;
            // GAPCyreLia gets its own object, and no fields are set on it here.
            Add<GAPCyreLia>(Obj("GAPCyreLia"));
        }

        static void Menu()
        {
            // The canvas also gets a GraphicRaycaster, which lets pointer clicks reach the buttons
            // built below.
            GameObject canvas = Ui("MenuCanvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            GAPMainMenu menu = Add<GAPMainMenu>(Obj("MainMenu"));

            menu.LogoLarge = Ui("LogoLarge", canvas.transform);
            menu.LogoLarge.AddComponent<Image>();
            menu.LogoSmall = Ui("LogoSmall", canvas.transform);
            menu.LogoSmall.AddComponent<Image>();
            // The small logo, the portraits and the button row each carry a CanvasGroup that the
            // menu keeps a reference to. A CanvasGroup's alpha applies to everything under its
            // object, so one value changes a whole group.
            menu.LogoSmallCanvasGroup = menu.LogoSmall.AddComponent<CanvasGroup>();

            GameObject portraits = Ui("Portraits", canvas.transform);
            menu.PortraitCanvasGroup = portraits.AddComponent<CanvasGroup>();
            menu.MariaImage = Ui("MariaImage", portraits.transform);
            menu.MariaImage.AddComponent<Image>();
            // AdamImage, unlike MariaImage, is built with false as Ui's third argument, as are the
            // panels further down.
            menu.AdamImage = Ui("AdamImage", portraits.transform, false);
            menu.AdamImage.AddComponent<Image>();

            GameObject buttons = Ui("Buttons", canvas.transform);
            menu.ButtonCanvasGroup = buttons.AddComponent<CanvasGroup>();
            // Btn takes the menu method to call on click. These four calls (Play, Resume, Practice
            // and Sync) also pass false as a last argument, which the Quit and Debug buttons leave
            // out.
            menu.PlayButton = Btn("PlayButton", buttons.transform, "Play", menu.Play, false).gameObject;
            menu.ResumeButton = Btn("ResumeButton", buttons.transform, "Resume", menu.ResumeGame, false).gameObject;
            menu.PracticeButton = Btn("PracticeButton", buttons.transform, "Practice", menu.StartPracticeMode, false).gameObject;
            menu.QuitButton = Btn("QuitButton", buttons.transform, "Quit", menu.Quit).gameObject;
            menu.SyncButton = Btn("SyncButton", buttons.transform, "Sync", menu.SyncAssessmentEngine, false).gameObject;
            // The Debug button is not stored on the menu; only its click handler links it to the
            // menu.
            Btn("DebugButton", buttons.transform, "Debug", menu.StartDebugMode);
            menu.PlayerIdText = Tmp("PlayerIdText", buttons.transform);

            // This panel and the four after it are each stored on the menu and hold their own
            // texts and buttons, whose clicks call menu methods. The trial-expired panel is the
            // only one with no button.
            menu.NewOrResumeGame = Ui("NewOrResumeGame", canvas.transform, false);
            Btn("NewGameButton", menu.NewOrResumeGame.transform, "New game", menu.StartNewGame);
            Btn("ResumeExistingButton", menu.NewOrResumeGame.transform, "Resume with id", menu.ResumeExistingGame);

            menu.NewPlayerIdDisplay = Ui("NewPlayerIdDisplay", canvas.transform, false);
            Tmp("NewPlayerIdTitle", menu.NewPlayerIdDisplay.transform, "Your player id:");
            menu.NewPlayerIdText = Tmp("NewPlayerIdText", menu.NewPlayerIdDisplay.transform);
            Btn("AcceptButton", menu.NewPlayerIdDisplay.transform, "Accept", menu.AcceptPlayerId);
            Btn("DeclineButton", menu.NewPlayerIdDisplay.transform, "Decline", menu.DontAcceptPlayerId);

            menu.EnterPlayerIdDisplay = Ui("EnterPlayerIdDisplay", canvas.transform, false);
            Tmp("EnterPlayerIdTitle", menu.EnterPlayerIdDisplay.transform, "Enter your player id:");
            // The entered-id field is a TMP_InputField rather than a text made with Tmp, so the
            // player can type into it.
            menu.PlayerEnteredIdText = Ui("PlayerEnteredIdText", menu.EnterPlayerIdDisplay.transform).AddComponent<TMP_InputField>();
            Btn("EnterButton", menu.EnterPlayerIdDisplay.transform, "Enter", menu.EnterPlayerId);
            Btn("CancelButton", menu.EnterPlayerIdDisplay.transform, "Cancel", menu.DontEnterPlayerId);

            menu.SaveNotFoundWarning = Ui("SaveNotFoundWarning", canvas.transform, false);
            Tmp("SaveNotFoundTitle", menu.SaveNotFoundWarning.transform, "No save was found for the player id");
            // EnteredPlayerIdText is given no text here, unlike the titles, which are built with a
            // third argument.
            menu.EnteredPlayerIdText = Tmp("EnteredPlayerIdText", menu.SaveNotFoundWarning.transform);
            Btn("SaveNotFoundOkButton", menu.SaveNotFoundWarning.transform, "OK", menu.AcceptSaveNotFound);

            menu.TrialPeriodExpired = Ui("TrialPeriodExpired", canvas.transform, false);
            Tmp("TrialPeriodExpiredText", menu.TrialPeriodExpired.transform, "The trial period has expired.");

            menu.MenuButtonSound = Sound(Obj("MenuButtonSound"), "Audio/menu_click");
            // The word list is created in memory with CreateInstance instead of being loaded as an
            // asset, and it is filled with twelve words before the menu gets it.
            GAPDicewareList words = ScriptableObject.CreateInstance<GAPDicewareList>();
            words.WordList = new List<string> { "apple", "river", "stone", "cloud", "maple", "tiger", "lemon", "piano", "candle", "orbit", "willow", "harbor" };
            menu.DicewareList = words;
        }
    }
}
