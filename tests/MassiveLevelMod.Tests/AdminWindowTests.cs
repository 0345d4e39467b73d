/*
 * Each test plays the mod through its interface: it starts the game or opens the admin window,
 * clicks controls by name, types into text boxes and steps frames. It then checks the mod's own
 * properties, the session's camera location and objects, and the text, visibility or colour of
 * controls. The game stays offline unless a test calls Global.Network.Connect or sets IsServer.
 * Dialogs are answered by clicking dialog-ok, which removes them from their parent so a later Find
 * sees only newer ones.
 */
using System.Linq;
using XEL.GUI;
using XEL.GUI.Controls;
using Yargis;
using Xunit;

namespace MassiveLevelMod.Tests
{
    /// <summary>
    /// Set Screen ID and the admin window's controls, on a game that plays offline.
    /// </summary>
    public class AdminWindowTests : GameTest
    {
        /// <summary>
        /// Takes the players label to be the admin window's last child, so these tests depend on
        /// that label being added after every other control in the window.
        /// </summary>
        private static Control PlayersLabel()
        {
            return Find("massive-admin-window").Children.Last();
        }

        [Fact]
        public void SetScreenIdMakesTheIdOneMoreThanTheScreenToTheRight()
        {
            Start();
            Frames(1);

            // The id entered names the screen to the right, so 3 is expected to become 4. The
            // frame before the checks lets any per-frame refresh of the level-id label happen, and
            // the answered prompt must be gone.
            SetScreenId("3");
            Frames(1);

            Assert.Equal(4, Mod.ScreenId);
            Assert.Equal("4", Find("massive-level-id").Text);
            Assert.Null(Find("dialog"));
        }

        [Fact]
        public void SetScreenIdIgnoresTextThatIsNoNumberAndANonAdminsIdBelowOne()
        {
            Start();
            // Connecting this machine's client as a non-admin is what brings the below-one rule
            // into play.
            Global.Network.Connect(false);
            Frames(1);

            SetScreenId("three");
            // 99999999999 is larger than int.MaxValue (2147483647), so it cannot be read as an id
            // either.
            SetScreenId("99999999999");
            // -1 would give the id 0, which is below one, so no id is set and nothing is recorded
            // in SetScreens.
            SetScreenId("-1");
            Assert.Null(Mod.ScreenId);
            Assert.Empty(Mod.SetScreens);

            // 0 gives 1, the lowest id a non-admin may set, and that single accepted value is
            // recorded once.
            SetScreenId("0");
            Assert.Equal(1, Mod.ScreenId);
            Assert.Single(Mod.SetScreens);
        }

        [Fact]
        public void AdminButtonOpensTheAdminWindowWithAllItsControls()
        {
            OpenAdmin();

            var window = (Window)Find("massive-admin-window");
            // The version is read from the mod's assembly in the same way, so the test does not
            // fix a number.
            Assert.Equal("Massive Level Admin " + typeof(MassiveLevelMod).Assembly.GetName().Version, window.Title);
            foreach (var name in new[] { "ui-on-button", "ui-off-button", "start-button", "set-cam-button", "max-cam-label", "renumber-max-button",
                "clear-cam-button", "prompt-cam-button", "reset-level-button", "track-check", "fire-hawktail-button", "fire-mukla-button",
                "slot-text", "offset-text", "zoom-text", "request-stats-button" })
            {
                // ControlSelector.Parse strips the leading '#', and Get searches the window's tree
                // depth first, so nested controls are found too.
                Assert.NotNull(ControlSelector.Parse("#" + name).Get(window));
            }
        }

        [Fact]
        public void GuiOffHidesTheHudAndGuiOnShowsItAgain()
        {
            OpenAdmin();

            Click("ui-off-button");
            // Off must hide all three HUD controls, so the check fails if any one of them is still
            // visible; on must show all three again.
            Assert.False(Find("massive-level-id").Visible || Find("massive-level-button").Visible || Find("pause-button").Visible);

            Click("ui-on-button");
            Assert.True(Find("massive-level-id").Visible && Find("massive-level-button").Visible && Find("pause-button").Visible);
        }

        [Fact]
        public void StartUnfreezesOnlyWhatLevelStartFroze()
        {
            var hawktail = Global.Level.Objects.GetByName("Hawktail");
            // Hawktail's second component is turned off in the level data before play. Level start
            // therefore did not freeze it, and Start must leave it off.
            hawktail.Components[1].Enabled = false;
            OpenAdmin();

            Click("start-button");
            // Thirty frames give the unfrozen components time to move the ships.
            Frames(30);

            Assert.True(World("Hawktail").Enabled && World("Amukil").Enabled);
            Assert.False(Ship("Hawktail").Components[1].Enabled);
            Assert.Equal(0, World("Hawktail").Location.Y);
            // Only Amukil strafes, and it strafes towards negative Y; Hawktail, whose strafer
            // stayed off, must not move along Y.
            Assert.True(World("Amukil").Location.Y < 0);
        }

        [Fact]
        public void SetCamsPutsTheCameraByTheScreenIdAndOffset()
        {
            OpenAdmin();
            Frames(1);
            SetScreenId("3");

            Click("set-cam-button");

            // CameraX(200, 4) gives the expected X for offset 200 and screen id 4 (the 3 entered
            // plus one). The last argument compares the two to two decimal places.
            Assert.Equal(CameraX(200, 4), Global.Session.CurrentCameraLocation.X, 2);
            // Set Cams must also copy the session's camera location to the camera itself.
            Assert.Equal(Global.Session.CurrentCameraLocation, Global.Camera.Position);
        }

        [Fact]
        public void RenumberMaxSetsTheMaxIdThatTheLabelShows()
        {
            OpenAdmin();

            Click("renumber-max-button");
            // The renumber button opens a prompt. Typing 7 and clicking OK answers it, and the
            // label then shows the new maximum with no screens set yet.
            Find("dialog-prompt").Text = "7";
            Click("dialog-ok");
            Frames(1);

            Assert.Equal("MAX ID: 7 / NUM SET: 0", Find("max-cam-label").Text);
        }

        [Fact]
        public void ClearCamsForgetsTheIdAndPromptCamsAsksAgain()
        {
            OpenAdmin();
            SetScreenId("3");

            // Clear Cams drops the id without asking anything, so no dialog is open afterwards.
            // Prompt Cams also drops it but opens a prompt for a new id.
            Click("clear-cam-button");
            Assert.Null(Mod.ScreenId);
            Assert.Null(Find("dialog"));

            SetScreenId("3");
            Click("prompt-cam-button");
            Assert.Null(Mod.ScreenId);
            Assert.NotNull(Find("dialog-prompt"));
        }

        [Fact]
        public void ResetLevelMakesTheObjectsAnewKeepingIdsAndSettings()
        {
            OpenAdmin();
            // The ships run for a while first, so there is moved and unfrozen state for the reset
            // to undo.
            Click("start-button");
            Frames(30);
            var before = Ship("Hawktail");

            Click("reset-level-button");

            var after = Ship("Hawktail");
            // Reset must build new entity objects yet keep each ID and the three session objects.
            // The Hawktail is back at Y = 0 with its strafer off, and the strafers' settings
            // survive the copy.
            Assert.NotSame(before, after);
            Assert.Equal(before.ID, after.ID);
            Assert.Equal(3, Global.Objects.Count);
            Assert.Equal(0, World("Hawktail").Location.Y);
            Assert.False(after.Components[1].Enabled);
            Assert.Equal(20, ((AutoStrafeComponent)after.Components[1]).MaxY);
            Assert.Equal(2, ((AutoStrafeComponent)after.Components[1]).IntensityOverage);
            Assert.Equal(0.5f, ((TimedAutoStrafeComponent)Ship("Amukil").Components[1]).StrafeTime);
        }

        [Fact]
        public void TrackCheckboxTurnsCameraTrackingOnAndOff()
        {
            OpenAdmin();

            Click("track-check");
            Frames(1);
            // One frame with the box checked is enough for tracking to move the camera to the
            // expected X.
            Assert.True(Mod.TrackCamera);
            Assert.Equal(3000, Global.Session.CurrentCameraLocation.X);

            // A second click unchecks the box, because CheckBox flips IsChecked on each left click
            // and then raises CheckChanged.
            Click("track-check");
            Assert.False(Mod.TrackCamera);
        }

        [Fact]
        public void FireShootsTheSlotFromTheShipOrAlerts()
        {
            OpenAdmin();
            Find("slot-text").Text = "2";

            // Each button fires the slot from the slot box at its own ship; the Mukla button fires
            // Amukil.
            Click("fire-hawktail-button");
            Click("fire-mukla-button");
            Assert.Equal(2, Ship("Hawktail").FiredSlot);
            Assert.Equal(2, Ship("Amukil").FiredSlot);

            Find("slot-text").Text = "two";
            Click("fire-hawktail-button");
            // Text that is not a number gives an alert titled "Bad slot id". It is closed with OK
            // before the next step so that Find sees only the later dialog.
            Assert.Equal("Bad slot id", ((Window)Find("dialog")).Title);
            Click("dialog-ok");

            Find("slot-text").Text = "1";
            Global.Objects.Remove(Ship("Amukil"));
            Click("fire-mukla-button");
            // With Amukil gone from the session, its button alerts instead of firing. Hawktail's
            // FiredSlot still holds the earlier 2, showing the 1 went to no ship.
            Assert.Equal("Couldn't locate object", ((Window)Find("dialog")).Title);
            Assert.Equal(2, Ship("Hawktail").FiredSlot);
        }

        [Fact]
        public void OffsetAndZoomBoxesTakeNumbersAndTurnRedOnOtherText()
        {
            OpenAdmin();
            Find("offset-text").Text = "250";
            Find("zoom-text").Text = "900";
            Frames(1);

            // One frame applies both boxes: the offset goes to the mod and the zoom to the
            // camera's Z, and valid text leaves both boxes white.
            Assert.Equal(250, Mod.CameraOffset);
            Assert.Equal(900, Global.Session.CurrentCameraLocation.Z);
            Assert.True(Find("offset-text").Style.TextColor == HSL.White && Find("zoom-text").Style.TextColor == HSL.White);

            Find("offset-text").Text = "wide";
            Find("zoom-text").Text = "far";
            Frames(1);

            // Text that is no number turns the boxes red and keeps the last good values, 250 and
            // 900.
            Assert.Equal(250, Mod.CameraOffset);
            Assert.Equal(900, Global.Session.CurrentCameraLocation.Z);
            Assert.True(Find("offset-text").Style.TextColor == HSL.Red && Find("zoom-text").Style.TextColor == HSL.Red);
        }

        [Fact]
        public void PlayersLabelShowsLocalServerOrTheRequestedStats()
        {
            OpenAdmin();
            Frames(1);
            // Offline, neither client nor server, the label shows (Local) with no count.
            Assert.Equal("Players: (Local)", PlayersLabel().Text);

            Global.Network.IsServer = true;
            Frames(1);
            // As a server with an empty connection list, the label counts 0 players.
            Assert.Equal("Players: 0 (Server)", PlayersLabel().Text);

            Global.Network.Connect(true);
            SetScreenId("3");
            Click("request-stats-button");
            Frames(1);
            // The admin connection puts one entry in the server's list, so the requested stats
            // report 1 player. The max-cam label reports id 4, the one just set, and one screen
            // set.
            Assert.Equal("Players: 1 (Stats)", PlayersLabel().Text);
            Assert.Equal("MAX ID: 4 / NUM SET: 1", Find("max-cam-label").Text);
        }
    }
}
