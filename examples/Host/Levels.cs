// The level scenes (each a GAPLevel whose Lua script plays the level) and the doc scene.
using TMPro;
using UnityEngine;
using static Host.Build;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Each level is a root object named "Level". Its script text is written into the
        /// non-public luaScript field of the object's GAPLuaScript through Set, as the inspector
        /// would.
        /// </summary>
        static GAPLevel Level(string lua)
        {
            GAPLevel level = Add<GAPLevel>(Obj("Level"));
            Set(level.GetComponent<GAPLuaScript>(), "luaScript", lua);
            return level;
        }

        /// <summary>
        /// Builds a clickable scene object. It is a root at the given position with a
        /// BoxCollider2D, plus two sprite children named from the lowercased name; for example,
        /// "Door" gives sprites "door" and "door_outline".
        /// </summary>
        static GAPProp Prop(string name, Vector3 position, string lua)
        {
            GameObject go = Obj(name);
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>();
            SpriteRenderer sprite = Add<SpriteRenderer>(Obj(name + "Sprite", go.transform));
            sprite.sprite = Art(name.ToLowerInvariant());
            SpriteRenderer outline = Add<SpriteRenderer>(Obj(name + "Outline", go.transform));
            outline.sprite = Art(name.ToLowerInvariant() + "_outline");
            GAPProp prop = Add<GAPProp>(go);
            prop.PropSprite = sprite;
            prop.PropSpriteOutline = outline;
            Set(go.GetComponent<GAPLuaScript>(), "luaScript", lua);
            return prop;
        }

        /// <summary>
        /// The script has four phases: an interlude with a choice, a dialogue with a menu, a
        /// typewriter passage with a choice, and a move into the Street location ending in explore
        /// mode. Each choice waits by yielding nil until an option callback sets its local. The
        /// stay-or-leave result is stored as the named bool stayed_for_meal, which the p30_00_end
        /// script reads. The Door prop is left inactive at the end.
        /// </summary>
        const string FirstLevel = @"
game.SetGameMode('black_screen')
game.FastClickOn()
game.SetNamedBool('day1_started', true)
game.OpenPlayerURL(game.GetPlayerId())
game.AudioPlayBackground({'Audio/street_ambience'}, 0.6, 1, true)
coroutine.yield(blackscreen.DoShow(0.5))
interlude.Show()
game.TextDisplayedInterlude('day1_il_intro')
interlude.Msg(gap_strings.day1_il_intro, 0.5)
game.TextDisplayedInterlude('day1_il_question')
interlude.Msg(gap_strings.day1_il_question, 0.5)
game.ChoicesDisplayed({'day1_il_stay', 'day1_il_leave'})
local stayed = nil
interlude.Option(gap_strings.day1_il_stay, 0.5, function() game.PlayerMadeChoice('day1_il_stay'); stayed = true end)
interlude.Option(gap_strings.day1_il_leave, 0.5, function() game.PlayerMadeChoice('day1_il_leave'); stayed = false end)
while stayed == nil do coroutine.yield(nil) end
game.SetNamedBool('stayed_for_meal', stayed)
interlude.Clear()
coroutine.yield(interlude.DoHide(0.3))
coroutine.yield(blackscreen.DoHide(0.5))

game.SetGameMode('dialog')
stage.SetArrangement('Front', 'Two')
stage.Target('Front', 'Maria', 'Left')
stage.TargetOffset('Front', 'Maria', 0)
stage.Enter('Front', 'Maria')
stage.SetSpotlight({'Maria'})
say('Maria', 'day1_maria_hello', name_maria)
stage.Target('Front', 'Adam', 'Right')
stage.TargetOffset('Front', 'Adam', 0)
stage.Portrait('Adam', 'adam_happy')
stage.Enter('Front', 'Adam')
stage.Flip('Adam', true)
stage.SetSpotlight({'Adam'})
say('Adam', 'day1_adam_hello', name_adam)
stage.Scale('Front', 'Maria', 1.2, 0.3)
stage.ActorColor('Maria', 1, 0.5, 0.5, 1, 0.3)
stage.Order('Maria', 20)
stage.Fade('Adam', 0.5, 0.3)
stage.TargetOffset('Front', 'Maria', -1)
coroutine.yield(stage.DoMove('Front', 'Maria', 0.5))
narrate('day1_narrator_street')
choose({'day1_menu_help', 'day1_menu_ignore'})

typewriter.Clear()
coroutine.yield(typewriter.DoShow(0.3))
game.TextDisplayedSayNarrator('day1_tw_story')
coroutine.yield(typewriter.DoText(gap_strings.day1_tw_story))
coroutine.yield(typewriter.DoAwaitInput(gap_strings.day1_tw_continue))
game.ChoicesDisplayed({'day1_tw_listen', 'day1_tw_interrupt'})
local listened = nil
typewriter.StartNewOptionGroup()
typewriter.Option(gap_strings.day1_tw_listen, 0.3, function() game.PlayerMadeChoice('day1_tw_listen'); listened = true end)
typewriter.Option(gap_strings.day1_tw_interrupt, 0.3, function() game.PlayerMadeChoice('day1_tw_interrupt'); listened = false end)
while listened == nil do coroutine.yield(nil) end
typewriter.Clear()
coroutine.yield(typewriter.DoHide(0.3))

stage.TargetOffset('Front', 'Adam', 12)
stage.MoveExit('Front', 'Adam', 0.5)
stage.FadeExit('Front', 'Maria', 0.5)
game.FadeoutDialogueOrNarrator()
game.AudioPlayForeground({'Audio/door_knock'}, 1, 0, false)
coroutine.yield(game.DoChangeLocation('Street', 12, 0.5))
coroutine.yield(game.DoPanToPropXCamera('Door', 1, 14, 0.5))
coroutine.yield(game.DoPanCamera(-3, 0, 16, 0.5))
coroutine.yield(game.DoResetCamera(0.5, false))
game.SpriteShow('Window', 0.3)
game.SpritePosition('Window', -2, 3, 0)
game.SpriteOffset('Window', 1, 0.5, 0.3)
game.SpriteFlip('Window')
game.PropShow('Letter', 0.3)
game.PropPosition('Letter', -6, -1, 0.3)
game.PropOffset('Door', 0, 1, 0.3)
game.PropActive('Door', false)
game.SetGameMode('explore')
game.StartSwipe()
game.SwipeHintNow(false)
";

        /// <summary>
        /// Waits, by yielding nil, until the menu option's callback sets done. It then hides the
        /// letter and sets the Door prop active again; the first level's script had set that prop
        /// inactive, so the door only becomes usable after the letter is closed.
        /// </summary>
        const string LetterScript = @"
game.SetGameMode('dialog')
coroutine.yield(docviewer.DoLoadDoc('doc_letter'))
coroutine.yield(docviewer.DoShow())
local done = false
menu.AddOption(gap_strings.day1_letter_close, true, function() done = true end)
while not done do coroutine.yield(nil) end
coroutine.yield(docviewer.DoHideClearAndDisable())
game.PropActive('Letter', false)
game.PropHide('Letter', 0.3)
game.PropActive('Door', true)
game.SetGameMode('explore')
";

        /// <summary>
        /// This script ends the level with ChangeScene('p30_00_end'), a scene registered in
        /// LevelScenes.
        /// </summary>
        const string DoorScript = @"
game.StopSwipe()
game.SetGameMode('dialog')
game.SpriteHide('Window', 0.3)
narrate('day1_narrator_door')
game.AudioCleanupForeground()
game.AudioCrossFadeBackground({'Audio/evening_ambience'}, 0.5, 1, true)
game.ChangeScene('p30_00_end')
";

        /// <summary>
        /// Object names here match the strings the first level's script passes: 'Letter', 'Door',
        /// 'Window' and 'Street'.
        /// </summary>
        static void FirstLevelScene()
        {
            Level(FirstLevel);
            Prop("Letter", new Vector3(-6, 0, 0), LetterScript);
            Prop("Door", new Vector3(8, 0, 0), DoorScript);
            // The window sprite starts with Visible set to false; the level script shows it later
            // with SpriteShow.
            GAPSprite window = Add<GAPSprite>(Obj("Window"));
            window.Visible = false;
            window.GetComponent<SpriteRenderer>().sprite = Art("window");
            Obj("Street").AddComponent<GAPLocation>().transform.position = new Vector3(20, 2, 0);
            // The parallax limits sit at x = -20 and x = 20. The Hills layer has Speed 0.5 and
            // points back to the system as its source.
            GAPParallaxSystem parallax = Add<GAPParallaxSystem>(Obj("Parallax"));
            parallax.LeftLimit = Add<Fungus.View>(Obj("LeftLimit", parallax.transform));
            parallax.LeftLimit.transform.position = new Vector3(-20, 0, 0);
            parallax.RightLimit = Add<Fungus.View>(Obj("RightLimit", parallax.transform));
            parallax.RightLimit.transform.position = new Vector3(20, 0, 0);
            GAPParallaxLayer hills = Add<GAPParallaxLayer>(Obj("Hills", parallax.transform));
            hills.Speed = 0.5f;
            hills.GAPParallaxSource = parallax;
        }

        /// <summary>
        /// Registers a scene whose builder makes only a Level object running the given script.
        /// </summary>
        static void Register(string name, string lua)
        {
            UnityEngine.SceneManagement.SceneManager.Register(name, () => Level(lua));
        }

        static void LevelScenes()
        {
            // Only day1_00_begin uses the full builder with props, sprite, location and parallax;
            // the other levels get a bare Level.
            UnityEngine.SceneManagement.SceneManager.Register("day1_00_begin", FirstLevelScene);
            // Narrates one of two endings depending on the stayed_for_meal bool that the first
            // level sets.
            Register("p30_00_end", @"
game.SetGameMode('black_screen')
coroutine.yield(blackscreen.DoShow(0.3))
if game.GetNamedBool('stayed_for_meal') then narrate('end_narrator_stayed') else narrate('end_narrator_left') end
narrate('end_narrator_thanks')
game.OpenPlayerURL(game.GetPlayerId())
");
            Register("_practice", @"
game.SetGameMode('dialog')
game.AudioPlayBackground({'Audio/street_ambience'}, 0.6, 0.5, true)
narrate('practice_intro')
choose({'day1_menu_help', 'day1_menu_ignore'})
game.AudioStopBackground(0.5)
narrate('practice_done')
game.LevelToMainMenu()
");
            // Adds one menu option per listed scene, waits until a callback stores the chosen
            // name, then changes to that scene.
            Register("_debug", @"
game.SetGameMode('dialog')
narrate('debug_intro')
game.OpenPlayerURL(game.GetPlayerId())
local level = nil
for _, name in ipairs({'day1_00_begin', 'p30_00_end'}) do
    menu.AddOption(name, true, function() level = name end)
end
while level == nil do coroutine.yield(nil) end
game.ChangeScene(level)
");
            // The scene name matches DoLoadDoc('doc_letter') in the letter prop's script. The
            // scene holds a single GAPDoc object with the letter text as its child.
            UnityEngine.SceneManagement.SceneManager.Register("doc_letter", () =>
            {
                GameObject doc = Ui("LetterDoc");
                doc.AddComponent<GAPDoc>();
                Tmp("LetterText", doc.transform, "Dear neighbour, welcome to the street. Come to the meal on Friday.");
            });
        }
    }
}
