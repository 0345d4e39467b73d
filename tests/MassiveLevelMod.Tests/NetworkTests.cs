/*
 * Sends the admin's commands both ways: by clicking the admin window's buttons on a connected
 * client, and by feeding raw messages into the server from connections with and without admin
 * rights. Each test asserts the effects on the mod's fields, the camera, the HUD and the ships.
 */
using System.Net;
using Xunit;
using Yargis;

namespace MassiveLevelMod.Tests
{
    /// <summary>
    /// The admin's commands as the mod's network messages, between this machine's client, the server and every screen.
    /// </summary>
    public class NetworkTests : GameTest
    {
        [Fact]
        public void AdminClientCommandsGoThroughTheServerToEveryScreen()
        {
            // Connecting before the first frame means the HUD that frame adds includes the admin
            // button this test clicks.
            Start();
            Global.Network.Connect(true);
            Frames(1);
            Click("massive-admin-button");
            Frames(1);

            SetScreenId("3");
            // Giving the screen id 3 is expected to leave MaxScreenId at 4 and one entry in
            // SetScreens.
            Assert.Equal(4, Mod.MaxScreenId);
            Assert.Single(Mod.SetScreens);

            Click("set-cam-button");
            // For screen 4 the expected X is CameraX(200, 4), checked to two decimal places.
            Assert.Equal(CameraX(200, 4), Global.Session.CurrentCameraLocation.X, 2);

            Click("ui-off-button");
            Assert.False(Find("massive-level-button").Visible);

            Click("renumber-max-button");
            Find("dialog-prompt").Text = "2";
            Click("dialog-ok");
            Assert.Equal(2, Mod.MaxScreenId);

            Click("start-button");
            Find("slot-text").Text = "1";
            Click("fire-hawktail-button");
            // The start button is expected to enable Amukil's world component.
            Assert.True(World("Amukil").Enabled);
            Assert.Equal(1, Ship("Hawktail").FiredSlot);

            Click("clear-cam-button");
            Assert.Null(Mod.ScreenId);
            Assert.Empty(Mod.SetScreens);

            Click("reset-level-button");
            Assert.Null(Ship("Hawktail").FiredSlot);
            Assert.False(World("Amukil").Enabled);
        }

        [Fact]
        public void ServerHonoursAdminCommandsOnlyFromAnAdminOrThisMachinesClient()
        {
            Start();
            Frames(1);
            Mod.MaxScreenId = 9;
            var hawktail = Ship("Hawktail");
            // A documentation address stands for another machine (nothing is sent anywhere); its answers come back here.
            var remote = Global.Network.Server.Accept(IPAddress.Parse("192.0.2.7"), false, Global.Network.Client);

            // The non-admin connection sends each message code with its arguments. None of them
            // may change the state checked below: MaxScreenId stays 9, the HUD stays visible, the
            // camera offset stays 300, and Hawktail is neither enabled, replaced nor fired.
            Send(remote, 1000, 2, true);
            Send(remote, 1001, false);
            Send(remote, 1002, 50);
            Send(remote, 1003);
            Send(remote, 1005);
            Send(remote, 1006, hawktail.ID, 1);
            Send(remote, 1007);
            Assert.Equal(9, Mod.MaxScreenId);
            Assert.Single(Mod.SetScreens);
            // SetScreens is expected to hold one entry both before and after 1004 from this
            // connection.
            Send(remote, 1004);
            Assert.Single(Mod.SetScreens);
            Assert.True(Find("massive-level-button").Visible);
            Assert.Equal(300, Mod.CameraOffset);
            Assert.False(World("Hawktail").Enabled);
            Assert.Same(hawktail, Ship("Hawktail"));
            Assert.Null(hawktail.FiredSlot);
            Assert.Null(Mod.PlayersCount);

            var admin = Global.Network.Server.Accept(IPAddress.Parse("192.0.2.8"), true, null);
            // The same message from a connection accepted as admin does take effect.
            Send(admin, 1000, 2, true);
            Assert.Equal(2, Mod.MaxScreenId);

            Global.Network.Connect(false);
            // After Connect(false), this machine's own client is still honoured: 1003 enables
            // Hawktail's world component.
            Global.Network.Client.SendToServer(1003);
            Assert.True(World("Hawktail").Enabled);
        }
    }
}
