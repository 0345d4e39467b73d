/*
 * Checks the mod through the game's own loop. Each test starts from the fresh state GameTest
 * builds, drives it with Start, Frames, Click or a network connect, and then asserts on the mod's
 * fields, the session camera, the objects' components and the combat screen's controls. Several
 * HUD checks depend on Frames running MassiveLevel_SessionUpdate before each game frame.
 */
using System;
using System.Linq;
using System.Net;
using Microsoft.Xna.Framework;
using XEL.GUI;
using Yargis;
using Yargis.Components;
using Xunit;

namespace MassiveLevelMod.Tests
{
    /// <summary>
    /// Loading, level start, session update, the HUD and connecting.
    /// </summary>
    public class ModTests : GameTest
    {
        [Fact]
        public void LoadingRegistersTheLuaFunctionsAndImportsTheModNamespace()
        {
            Assert.Equal("Massive Level Support", Mod.Name);
            Assert.Equal(300, Mod.CameraOffset);
            Assert.Empty(Mod.SetScreens);
            // Constructing AutoStrafeComponent by its bare name from Lua shows that loading
            // brought the mod's namespace into the Lua state GameTest created.
            Assert.IsType<AutoStrafeComponent>(Lua.DoString("return AutoStrafeComponent()")[0]);

            Lua.DoString("MassiveLevel_Start()");

            // Starting the level is expected to record the current session as the massive one.
            Assert.Same(Global.Session, Mod.MassiveSession);
        }

        [Fact]
        public void LevelStartFreezesWhatMovesAndForgetsTheAdminStats()
        {
            // The AI components go onto the level's template Hawktail before Start, so Populate
            // carries them into the session's copy, and the test can then show that start disables
            // them too.
            var hawktail = Global.Level.Objects.GetByName("Hawktail");
            hawktail.Components.Add(new AIComponent());
            hawktail.Components.Add(new BozoAIComponent());
            Global.Game.CenterText.SetText("Waiting for players", TimeSpan.Zero);
            Mod.MaxScreenId = 5;
            Mod.PlayersCount = 3;
            Mod.SetScreensCount = 2;
            // An accepted loopback connection is put into SetScreens only so the test can show
            // that start empties it.
            Mod.SetScreens.Add(Global.Network.Server.Accept(IPAddress.Loopback, true, null));

            Start();
            // Thirty frames give the ships time to move, had start left them enabled; Hawktail's
            // velocity must still be zero afterwards.
            Frames(30);

            Assert.Equal(string.Empty, Global.Game.CenterText.Text);
            Assert.Equal(0, Mod.MaxScreenId);
            Assert.Null(Mod.PlayersCount);
            Assert.Null(Mod.SetScreensCount);
            Assert.Empty(Mod.SetScreens);
            Assert.All(Global.Objects.SelectMany((obj) => obj.Components), (comp) => Assert.False(comp.Enabled));
            Assert.Equal(Vector3.Zero, World("Hawktail").Velocity);
        }

        [Fact]
        public void SessionUpdateTracksTheCameraToTheLogoOnlyWhenAsked()
        {
            Start();
            Frames(1);
            // Without TrackCamera the camera stays at (0, 0, 1500) even though the logo sits at X
            // 5000.
            Assert.Equal(new Vector3(0, 0, 1500), Global.Session.CurrentCameraLocation);

            Mod.TrackCamera = true;
            Frames(1);

            Assert.Same(Global.Session, Mod.MassiveSession);
            // With tracking on, the camera is expected at (3000, 40, 1500): Y follows the logo's
            // 40, and Z stays at 1500.
            Assert.Equal(new Vector3(3000, 40, 1500), Global.Session.CurrentCameraLocation);
        }

        [Fact]
        public void MassiveHudIsAddedOnceOnTheCombatScreen()
        {
            Start();
            Frames(2);

            // The screen id label is expected as the first child, ahead of the controls GameTest
            // added.
            Assert.Equal("massive-level-id", Global.GUI.Screen.Children[0].Name);
            // Single checks that two frames of updates still add the button only once.
            Assert.Single(Global.GUI.Screen.Children, (ctrl) => ctrl.Name == "massive-level-button");
            Assert.Single(Global.GUI.Screen.Children, (ctrl) => ctrl.Name == "massive-admin-button");
            Assert.False(Find("minimap").Visible);
            Assert.Equal(new Scalar(1, -40), Find("pause-button").Style.Y);
        }

        [Fact]
        public void HudIsNotAddedOutsideTheMassiveSessionNorHeadlessNorOnAnotherScreen()
        {
            // Before Start there is no massive session, so a frame adds no HUD.
            Global.Game.Frame();
            Assert.Null(Find("massive-level-button"));

            Start();
            // Swapping in a new session after Start makes the mod drop its massive session on the
            // next frame.
            Global.Session = new GameSession();
            Global.Game.Frame();
            Assert.Null(Mod.MassiveSession);
            Assert.Null(Find("massive-level-button"));

            Frames(1);
            Global.NoGraphics = true;
            // A plain Screen styled with show-editor-hud is expected to get the HUD, but only
            // while NoGraphics is false.
            Global.GUI.Screen = new Screen();
            Global.GUI.Screen.Style.Set("show-editor-hud", true);
            Frames(1);
            Assert.Null(Find("massive-level-button"));

            Global.NoGraphics = false;
            Frames(1);
            Assert.NotNull(Find("massive-level-button"));

            // A new Screen without that style gets no HUD.
            Global.GUI.Screen = new Screen();
            Frames(1);
            Assert.Null(Find("massive-level-button"));
        }

        [Fact]
        public void ConnectingDuringTheMassiveSessionAddsTheAdminButton()
        {
            Start();

            Global.Network.Connect(true);

            // Connecting is expected to add the admin button and not the level button.
            Assert.NotNull(Find("massive-admin-button"));
            Assert.Null(Find("massive-level-button"));
        }
    }
}
