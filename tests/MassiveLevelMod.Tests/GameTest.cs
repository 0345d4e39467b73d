using System;
using Microsoft.Xna.Framework;
using NLua;
using PlazSharp.Network.Helpers;
using PlazSharp.Network.Server;
using XEL.Extensions;
using XEL.GUI;
using XEL.GUI.Controls;
using Yargis;
using Yargis.Components;
using Yargis.GUI.Screens;
using Yargis.Network;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MassiveLevelMod.Tests
{
    /// <summary>
    /// Plays the game's part as the example host does: one mod for all tests, the game's state set up afresh for each,
    /// with a level of a logo, a "Hawktail" ship that auto strafes and an "Amukil" ship that strafes timed.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// One mod serves all tests and is added to Global.Game.Mods once, since every mod in that
        /// list gets offered messages and updated each frame. The tests share this mod and Global,
        /// which is why the assembly turns off parallel tests.
        /// </summary>
        protected static readonly MassiveLevelMod Mod = CreateMod();

        protected GameTest()
        {
            // Global.Game and its Mods list live across tests, while the rest of Global is
            // replaced here.
            Global.Session = new GameSession();
            Global.Types = new EntityCollection();
            Global.Level = new Level();
            Global.GUI.Screen = new CombatScreen();
            Global.GUI.Screen.Add(new Window() { Name = "minimap" });
            Global.GUI.Screen.Add(new Button() { Name = "pause-button" });
            Global.Camera = new Camera() { FieldOfView = MathHelper.PiOver4 };
            Global.Network = new NetworkManager();
            Global.NoGraphics = false;
            // The mod's own state outlives each test, so tracking and the camera id are reset
            // before Load runs on the fresh globals.
            Mod.TrackCamera = false;
            Mod.ReceiveClearCamera(false);
            Mod.Load();
            Lua = new Lua();
            // LoadCLRPackage must come before the mod's LoadLua, because it gives Lua NLua's
            // import and the loading test expects the mod's namespace to be imported.
            Lua.LoadCLRPackage();
            Mod.LoadLua(Lua);

            // The logo is what a tracked camera follows.
            AddToLevel(new Entity(), "Yargis Logo", null).Location = new Vector3(5000, 40, 0);
            // Each entity gets its WorldComponent first and its strafe component second.
            AddToLevel(new Ship(), "Hawktail", new AutoStrafeComponent() { MaxY = 20, IntensityOverage = 2 });
            AddToLevel(new Ship(), "Amukil", new TimedAutoStrafeComponent() { StrafeTime = 0.5f });
        }

        protected Lua Lua { get; private set; }

        public void Dispose()
        {
            Lua.Dispose();
        }

        private static MassiveLevelMod CreateMod()
        {
            var mod = new MassiveLevelMod();
            Global.Game.Mods.Add(mod);
            return mod;
        }

        private static WorldComponent AddToLevel(Entity entity, string name, IEntityComponent strafe)
        {
            var world = new WorldComponent();
            entity.Name = name;
            entity.Components.Add(world);
            if (strafe != null) entity.Components.Add(strafe);
            Global.Level.Objects.Add(entity);
            return world;
        }

        /// <summary>
        /// Puts the level's objects into the session, as a level script does.
        /// </summary>
        protected static void Populate()
        {
            // The copies keep the level's IDs, so the same ship has one ID in both the level and
            // the session.
            Global.Objects.AddRange(Global.Level.Objects.CreateInstancesPreserveID());
        }

        protected void Start()
        {
            Populate();
            Lua.DoString("MassiveLevel_Start()");
        }

        protected void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each frame runs the mod's Lua session update, then the game's own frame with its
                // 1/60 s step.
                Lua.DoString("MassiveLevel_SessionUpdate()");
                Global.Game.Frame();
            }
        }

        /// <summary>
        /// Starts the level, lets the HUD come up and opens the admin window.
        /// </summary>
        protected void OpenAdmin()
        {
            Start();
            Frames(1);
            Click("massive-admin-button");
        }

        protected static Control Find(string name)
        {
            return ControlSelector.Parse("#" + name).Get(Global.GUI.Screen);
        }

        protected static void Click(string name)
        {
            var control = Find(name);
            // A click only raises the MouseLeftClick event, and a control that Find cannot find
            // makes this throw.
            control.Events.Invoke("MouseLeftClick", control);
        }

        protected static void SetScreenId(string text)
        {
            // This needs the HUD's level button, so a frame must have run after Start.
            Click("massive-level-button");
            Find("dialog-prompt").Text = text;
            Click("dialog-ok");
        }

        protected static Ship Ship(string name)
        {
            return (Ship)Global.Objects.GetByName(name);
        }

        protected static WorldComponent World(string name)
        {
            return Global.Objects.GetByName(name).GetComp<WorldComponent>();
        }

        protected static void Send(IServerConnection from, params object[] values)
        {
            // This packs the values as a client would and hands them straight to the server, as if
            // they came over that connection.
            Global.Network.Server.Receive(from, NetPack.Pack2(values));
        }

        /// <summary>
        /// X of a camera on the screen of that id: -2 * (tan(fov/2) * Z + offset) * id.
        /// </summary>
        protected static float CameraX(float offset, int id)
        {
            // With Z 1500 and a field of view of pi/4, tan(pi/8) * 1500 is about 621.32. Offset
            // 200 and id 4 then give -2 * 821.32 * 4, about -6570.56.
            return (float)(-2 * (Math.Tan(MathHelper.PiOver4 / 2) * 1500 + offset) * id);
        }
    }
}
