/*
 * Plays the first level through the host program and reads actor placement, sprites, colours,
 * camera, doc viewer and audio state back from the inspect blocks in its output. Inspected cuts
 * the output at each echoed inspect command, so a test can pick the nth time an object was
 * inspected. ToExplore and ReadLetter are step sequences shared by several tests. Positions,
 * colours and numbers are compared as the exact text the host prints, so a change in its number
 * formatting breaks the assertions.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Stage, explore mode, camera, doc viewer and audio, from the first level as a player plays it.</summary>
    public class StageTests
    {
        /// <summary>The block that one inspect command printed.</summary>
        static string Inspected(string output, string command, int nth = 0)
        {
            // The host echoes each command as "> command". The piece before the first echo is
            // skipped, so nth 0 is blocks[1]; with two inspects of an object there are three
            // pieces, and nth 1 picks the last. Each block ends where the next echoed command
            // starts.
            string[] blocks = output.Split("> inspect " + command + "\n");
            return blocks[nth + 1].Split("\n> ")[0];
        }

        /// <summary>
        /// All the steps that lead from a new game into explore mode.
        /// </summary>
        static readonly string[] ToExplore = Player.Steps(Player.NewGame, Player.Interlude, Player.Dialogue, Player.Menu, Player.Typewriter);
        /// <summary>
        /// Opens the letter, waits for the doc to load, puts it down and waits for it to close.
        /// </summary>
        static readonly string[] ReadLetter = { "click Letter", "wait 3", "click Put the letter down", "wait 3" };

        [Fact]
        public void StagePlacesActorsOnMarksWithOverridesSpotlightAndNameLabel()
        {
            string output = Player.Run("_menu", Built.TempDir(), Player.Steps(Player.NewGame, Player.Interlude,
                new[] { "inspect Front/Maria", "inspect NamePanel", "click Dialogue", "wait 1.5", "inspect NamePanel", "click DialogueContinue", "wait 2",
                    "inspect Front/Maria", "inspect Front/Adam" }));

            // The first inspect comes right after entering, with the actor on its mark at full
            // colour.
            string entered = Inspected(output, "Front/Maria");
            Assert.Contains("position=(-15.00, -2.00, 0.00)", entered);
            Assert.Contains("sprite = maria_neutral (Sprite)", entered);
            Assert.Contains("sortingOrder = 10", entered);
            Assert.Contains("color = RGBA(1.000, 1.000, 1.000, 1.000)", entered);
            Assert.Contains("anchoredPosition=(480.00, 0.00)", Inspected(output, "NamePanel"));
            // The second name panel inspect, index 1, follows the dialogue click, and its anchored
            // x has moved from 480 to 1440.
            Assert.Contains("anchoredPosition=(1440.00, 0.00)", Inspected(output, "NamePanel", 1));

            // After the second line, the same actor is one unit further left, scaled up, drawn in
            // front and tinted darker.
            string maria = Inspected(output, "Front/Maria", 1);
            Assert.Contains("position=(-16.00, -2.00, 0.00)", maria);
            Assert.Contains("localScale=(1.20, 1.20", maria);
            Assert.Contains("sortingOrder = 20", maria);
            Assert.Contains("color = RGBA(0.600, 0.300, 0.300, 1.000)", maria);

            // The other actor faces the opposite way and is half transparent.
            string adam = Inspected(output, "Front/Adam");
            Assert.Contains("position=(15.00, -2.00, 0.00)", adam);
            Assert.Contains("sprite = adam_happy (Sprite)", adam);
            Assert.Contains("flipX = True", adam);
            Assert.Contains("color = RGBA(1.000, 1.000, 1.000, 0.500)", adam);
        }

        [Fact]
        public void ActorsLeaveTheStageByMovingAndFadingOut()
        {
            string output = Player.Run("_menu", Built.TempDir(), Player.Steps(ToExplore, new[] { "inspect Front/Maria" }));
            // By explore mode both actors have left the stage, so the host finds nothing to
            // inspect.
            Assert.Contains("[Host] no object named or showing 'Front/Maria'", output);
            Assert.DoesNotContain("[inspect] Adam scene=_game", output);
        }

        [Fact]
        public void ExploreModeSwipesTheCameraWithinItsLimitsAndRunsPropScripts()
        {
            // The two drags go in opposite directions, and each is expected to stop at a camera
            // limit, 20 and then -20.
            string output = Player.Run("_menu", Built.TempDir(), Player.Steps(ToExplore,
                new[] { "inspect Window", "inspect SwipeHint", "click Door", "wait 1", "drag 1500 500", "wait 3", "inspect GameCamera", "inspect Hills", "inspect SwipeHint",
                    "drag 300 1700", "wait 3", "inspect GameCamera" }, ReadLetter, new[] { "click Letter", "wait 1", "click Door", "wait 1", "show" }));

            string window = Inspected(output, "Window");
            Assert.Contains("position=(-1.00, 3.50, 0.00)", window);
            Assert.Contains("flipX = True", window);
            Assert.Contains("color = RGBA(1.000, 1.000, 1.000, 1.000)", window);
            // The output is cut between echoed commands to see which clicks started Lua. The first
            // door click and the second letter click start none, while the last door click does.
            int door = output.IndexOf("> click Door"), letterAgain = output.LastIndexOf("> click Letter"), doorAgain = output.LastIndexOf("> click Door");
            Assert.DoesNotContain("Lua Focus [Start]", output.Substring(door, output.IndexOf("> drag") - door));
            Assert.DoesNotContain("Lua Focus [Start]", output.Substring(letterAgain, doorAgain - letterAgain));
            Assert.Contains("Lua Focus [Start]", output.Substring(doorAgain));

            Assert.Contains("[inspect] SwipeHint scene=_game active=True", output);
            Assert.Contains("position=(20.00,", Inspected(output, "GameCamera"));
            Assert.Contains("[GAP]In scene: day1_00_begin Player panned to x coordinate: 20", output);
            // Hills sits at local x 10 while the camera is at 20, so it follows at half the
            // camera's move.
            Assert.Contains("localPosition=(10.00, 0.00, 0.00)", Inspected(output, "Hills"));
            Assert.Contains("[inspect] SwipeHint scene=_game active=False", output);
            Assert.Contains("position=(-20.00,", Inspected(output, "GameCamera", 1));
            Assert.Contains("[GAP]In scene: day1_00_begin Player panned to x coordinate: -20", output);
            Assert.Contains("[text] NarratorText: You knock on the door and go home for the night.", output);
        }

        [Fact]
        public void DocViewerLoadsTheDocZoomsByWheelAndPinchAndClears()
        {
            string output = Player.Run("_menu", Built.TempDir(), Player.Steps(ToExplore,
                new[] { "click Letter", "wait 3", "inspect LetterDoc", "scroll 0.5", "wait 0.5", "inspect DocContent", "pinch 200 800", "wait 1", "inspect DocContent",
                    "scroll 100", "wait 2", "inspect DocContent", "click Put the letter down", "wait 3", "inspect DocViewer", "inspect LetterDoc" }));

            Assert.Contains("[Scene] unloaded doc_letter", output);
            Assert.Contains("[inspect] LetterDoc scene=_game active=True", output);
            // The three DocContent inspects come after a small scroll, after a pinch, and after a
            // large scroll.
            float wheel = Scale(Inspected(output, "DocContent"));
            float pinch = Scale(Inspected(output, "DocContent", 1));
            // A 0.5 wheel step zooms in above 1 but not past 1.5. The pinch adds at least 0.5
            // more, and the large scroll is expected to stop at a scale of 3.
            Assert.InRange(wheel, 1.01f, 1.5f);
            Assert.InRange(pinch, wheel + 0.5f, 3f);
            Assert.InRange(Scale(Inspected(output, "DocContent", 2)), 2.9f, 3f);
            Assert.Contains("[inspect] DocViewer scene=_game active=False", output);
            Assert.Contains("[Host] no object named or showing 'LetterDoc'", output);
        }

        static float Scale(string inspected)
        {
            // Takes the x part of localScale and parses it with the invariant culture, so a
            // decimal comma in the machine's culture cannot change the value.
            string s = inspected.Split("localScale=(")[1].Split(',')[0];
            return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void AudioPlaysCrossFadesAndCleansUpTracks()
        {
            string output = Player.Run("_menu", Built.TempDir(), Player.Steps(Player.NewGame, new[] { "inspect BackgroundTrack" }, Player.Interlude, Player.Dialogue,
                Player.Menu, Player.Typewriter, new[] { "inspect ForegroundTrack" }, ReadLetter, new[] { "click Door", "wait 1.5", "click Narrator", "wait 0.5", "inspect BackgroundTrack", "inspect ForegroundTrack", "wait 1.5", "inspect BackgroundTrack" }));

            string playing = Inspected(output, "BackgroundTrack");
            Assert.Contains("clip = street_ambience (AudioClip)", playing);
            Assert.Contains("volume = 0.6", playing);
            Assert.Contains("loop = True", playing);
            Assert.Contains("clip = door_knock (AudioClip)", Inspected(output, "ForegroundTrack"));
            // In the middle of the cross-fade, the background track holds both the old clip and
            // the new one.
            string crossing = Inspected(output, "BackgroundTrack", 1);
            Assert.Contains("clip = street_ambience (AudioClip)", crossing);
            Assert.Contains("clip = evening_ambience (AudioClip)", crossing);
            // By this point the one-shot foreground track holds no audio source.
            Assert.DoesNotContain("AudioSource", Inspected(output, "ForegroundTrack", 1));
            string crossed = Inspected(output, "BackgroundTrack", 2);
            // Once the fade ends, only the new clip is left.
            Assert.DoesNotContain("street_ambience", crossed);
            Assert.Contains("clip = evening_ambience (AudioClip)", crossed);
        }
    }
}
