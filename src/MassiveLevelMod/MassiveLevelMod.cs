/*
 * A singleton mod coordinates one level spread across several networked screens, each machine
 * showing its own horizontal slice of the world. A Lua script calls ScriptStart to bind the
 * current session and pause movement and AI components until a start command turns them back on,
 * and calls SessionUpdate to keep that binding. While the bound session is active, Update adds a
 * screen-ID label and button to the GUI; the ID chosen there is sent to the server, which tracks
 * the highest ID and which connections reported one. Further commands numbered from 1000 relay GUI
 * visibility, camera placement, clearing, level reset, start and bullet firing, most of them only
 * when they come from an admin connection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using NLua;
using PlazSharp.Network.Server;
using Yargis;
using Yargis.Components;
using Yargis.Editor;
using Yargis.GUI.Screens;
using Yargis.Network;
using XEL.GUI;
using XEL.GUI.Controls;
using XEL.Extensions;

namespace MassiveLevelMod
{
    public class MassiveLevelMod : YargisMod, INetworkMod
    {
        /// <summary>
        /// Set by the constructor; the static methods called from Lua reach the mod only through
        /// this property.
        /// </summary>
        public static MassiveLevelMod Instance { get; private set; }

        public MassiveLevelMod()
        {
            // A second construction throws before Instance is overwritten, so the first object
            // stays the one that Lua and the network handlers use.
            if (Instance != null) throw new InvalidOperationException("MassiveLevelMod is a singleton and multiple copies cannot be instantiated.");

            Instance = this;
        }

        #region YargisMod Members

        public override string Name { get { return "Massive Level Support"; } }
        
        public override string Description { get { return "Support for the massive connected screen level."; } }

        /// <summary>
        /// Update sets this back to null as soon as Global.Session is a different object, so the
        /// GUI is only added to the session a script bound.
        /// </summary>
        public Yargis.GameSession MassiveSession { get; set; }

        /// <summary>
        /// Built by ScriptStart and run by ReceiveStart. It is not cleared after running, so a
        /// repeated start re-enables the same components again.
        /// </summary>
        private Action OnStart;
        

        /// <summary>
        /// SetScreens must exist before ScriptStart clears it or a screen-ID message locks it.
        /// </summary>
        public override void Load()
        {
            CameraOffset = 300;
            SetScreens = new HashSet<IServerConnection>();
        }

        public override void LoadLua(Lua lua)
        {
            // The static methods are looked up by name through reflection, so renaming them breaks
            // these script bindings.
            lua.RegisterFunction("MassiveLevel_Start", this.GetType().GetMethod("ScriptStart"));
            lua.RegisterFunction("MassiveLevel_SessionUpdate", this.GetType().GetMethod("SessionUpdate"));
            // Importing the executing assembly's namespace lets scripts reach the types declared
            // here.
            lua.DoString("import('" + Assembly.GetExecutingAssembly().FullName + "', 'MassiveLevelMod')", "chunk");
        }

        /// <summary>
        /// Runs every frame; the AddMassiveGUI name check makes repeated calls add the controls
        /// only once per screen.
        /// </summary>
        public override void Update()
        {
            if (MassiveSession != null && Global.Session == MassiveSession)
            {
                AddMassiveGUI();
            }
            else
            {
                MassiveSession = null;
            }
        }

        public static void SessionUpdate()
        {
            Instance.MassiveSession = Global.Session;

            if (Instance.TrackCamera)
            {
                var logo = Global.Session.Objects.GetByName("Yargis Logo");
                var world = (logo != null) ? logo.GetComp<WorldComponent>() : null;
                // The camera is placed 2000 units left of the object named "Yargis Logo", at its Y
                // and the current Z. For example, a logo at X 5000 puts the camera at X 3000. If
                // the object is missing or has no WorldComponent, the camera is left alone.
                if (world != null) Global.Session.CurrentCameraLocation = new Microsoft.Xna.Framework.Vector3(world.Location.X - 2000, world.Location.Y, Global.Session.CurrentCameraLocation.Z);
            }
        }

        public static void ScriptStart()
        {
            Global.Game.CenterText.SetText(string.Empty, TimeSpan.Zero);
            Instance.MassiveSession = Global.Session;
            // Resetting the admin stats keeps counts from an earlier run from being shown.
            Instance.MaxScreenId = 0;
            Instance.PlayersCount = null;
            Instance.SetScreensCount = null;

            Instance.SetScreens.Clear();
            // Only components that are enabled right now are collected, so any that were already
            // off stay off after the start command.
            var reenable = new List<IEntityComponent>();
            for (int iObj = 0; iObj < Global.Session.Objects.Count; iObj++)
            {
                for (int iComp = 0; iComp < Global.Session.Objects[iObj].Components.Count; iComp++)
                {
                    var comp = Global.Session.Objects[iObj].Components[iComp];
                    if (comp.Enabled)
                    {
                        // World, AI and strafe components are switched off so the level holds
                        // still until the start command arrives.
                        if (comp is WorldComponent || comp is AIComponent || comp is BozoAIComponent || comp is TimedAutoStrafeComponent || comp is AutoStrafeComponent)
                        {
                            comp.Enabled = false;
                            reenable.Add(comp);
                        }
                    }
                }
            }

            // The closure captures this run's list, so each ScriptStart replaces the re-enable
            // list left by the one before.
            Instance.OnStart = () =>
            {
                for (int i = 0; i < reenable.Count; i++)
                {
                    reenable[i].Enabled = true;
                }
            };
            
        }

        /// <summary>
        /// Controls are added only on a combat screen or a screen styled to show the editor HUD,
        /// and only while no control named massive-level-button exists; that name is the guard
        /// against adding them twice.
        /// </summary>
        private void AddMassiveGUI()
        {
            if (Global.NoGraphics) return;

            if (Global.GUI.Screen is CombatScreen || Global.GUI.Screen.Style.GetAs<bool>("show-editor-hud"))
            {
                if (ControlSelector.Parse("#massive-level-button").Get(Global.GUI.Screen) == null)
                {
                    var lblId = new Label() { Name = "massive-level-id", Group = "label-left" };
                    lblId.Style.Location = new Scalar2(new Scalar(1, -400), new Scalar(1, -150));
                    lblId.Style.Size = new Scalar2(400, 190);
                    lblId.Style.FontSize = 72;
                    lblId.Style.TextAlignVert = VerticalAlign.Top;
                    lblId.Style.TextWrap = true;
                    // Each frame the label shows ScreenId, or an empty string when it is unset.
                    // Text is assigned only when it differs.
                    lblId.Events.OnUpdate += (ctrl) =>
                    {
                        var id = (ScreenId != null) ? ScreenId.Value.ToString() : string.Empty;
                        if (lblId.Text != id) lblId.Text = id;
                    };
                    Global.GUI.Screen.Add(lblId);
                    // After Add, the label is moved to index 0 of Children, ahead of the controls
                    // that were added before it.
                    Global.GUI.Screen.Children.Remove(lblId);
                    Global.GUI.Screen.Children.Insert(0, lblId);
                    
                    var btnMass = new Button() { Name = "massive-level-button", Text = "Set Screen ID" };
                    btnMass.Style.Location = new Scalar2(new Scalar(1, -400), new Scalar(1, -40));
                    btnMass.Style.Size = new Scalar2(190, 30);
                    btnMass.Events.OnLeftClick += (c) =>
                    {
                        var dia = DialogWindow.Prompt(Global.GUI.Screen, "Enter ID", "Please enter the ID of the screen to your right.", 300, 200);
                        dia.Events.OnDialogResponse += (c2) =>
                        {
                            if (dia.ResponseBool)
                            {
                                try
                                {
                                    // The stored ID is the entered number plus one: if the screen
                                    // to the right is 0, this screen becomes 1. Text that does not
                                    // parse as an int is caught below and leaves ScreenId
                                    // unchanged.
                                    var id = int.Parse(dia.PromptBox.Text) + 1;
                                    
                                    // Non-admins cannot end up with an ID of 0 or below, so an
                                    // entry of -1 or lower is ignored for them; admins may use it.
                                    if (!IsAdmin && id <= 0) return;

                                    if (Global.Network.IsClient)
                                    {
                                        // Only a client reports its ID to the server, as command
                                        // 1000; a machine that is not a client just keeps the ID
                                        // locally.
                                        Global.Network.Client.SendToServer(1000 + 0, id);
                                    }
                                    ScreenId = id;
                                }
                                catch (FormatException) { }
                                catch (OverflowException) { }
                            }
                        };
                    };
                    Global.GUI.Screen.Add(btnMass);
                    
                    // The minimap is hidden and the pause button is moved onto the same bottom row
                    // as the new button.
                    var mmWin = ControlSelector.Parse("#minimap").Get(Global.GUI.Screen);
                    if (mmWin != null) mmWin.Visible = false;
                    var pauseButton = ControlSelector.Parse("#pause-button").Get(Global.GUI.Screen);
                    if (pauseButton != null) pauseButton.Style.Y = new Scalar(1, -40);

                    // IsAdmin is checked only when the controls are first built; the CONNECTED
                    // message calls AddAdminGUI again later.
                    if (IsAdmin) AddAdminGUI();
                }
            }
        }

        /// <summary>
        /// Uses the same screen test and name guard as AddMassiveGUI. Each click on the button adds
        /// a new admin window.
        /// </summary>
        private void AddAdminGUI()
        {
            if (Global.NoGraphics) return;

            if (Global.GUI.Screen is CombatScreen || Global.GUI.Screen.Style.GetAs<bool>("show-editor-hud"))
            {
                if (ControlSelector.Parse("#massive-admin-button").Get(Global.GUI.Screen) == null)
                {
                    var btn = new Button() { Name = "massive-admin-button", Text = "Massive Admin" };
                    btn.Style.Location = new Scalar2(new Scalar(1, -600), new Scalar(1, -40));
                    btn.Style.Size = new Scalar2(190, 30);
                    btn.Events.OnLeftClick += (c) => Global.GUI.Screen.Add(AdminWindow.CreateAdminWindow());
                    Global.GUI.Screen.Add(btn);
                }
            }
        }

        #endregion
        #region INetworkMod Members

        public bool TrackCamera { get; set; }

        /// <summary>
        /// Null until the user sets an ID or after a clear command; while it is null, camera
        /// placement is skipped.
        /// </summary>
        public int? ScreenId { get; protected set; }

        #region Admin

        /// <summary>
        /// True when this machine is not a client, when the client is flagged as admin, or when
        /// this process is the server.
        /// </summary>
        public static bool IsAdmin { get { return (!Global.Network.IsClient || Global.Network.Client.IsAdmin == true || Global.Network.IsServer); } }

        /// <summary>
        /// On the server this is the highest screen ID received; on clients the stats reply
        /// overwrites it.
        /// </summary>
        public int MaxScreenId { get; set; }

        /// <summary>
        /// The server locks on this set itself whenever it changes it in response to a message.
        /// </summary>
        public HashSet<IServerConnection> SetScreens { get; protected set; }

        public int? PlayersCount { get; set; }

        public int? SetScreensCount { get; set; }

        /// <summary>
        /// World units added to each half-screen width. Load sets it to 300, and admin command 1002
        /// replaces it.
        /// </summary>
        public float CameraOffset { get; set; }

        #endregion Admin

        public void ReceiveGUIVisibilityChange(bool uiOn)
        {
            // The control changes are handed to Global.Game.Invoker rather than being made
            // directly inside the message handler.
            Global.Game.Invoker.Invoke(() =>
            {
                var btn = ControlSelector.Parse("#massive-level-button").Get(Global.GUI.Screen);
                var lbl = ControlSelector.Parse("#massive-level-id").Get(Global.GUI.Screen);
                var btnPause = ControlSelector.Parse("#pause-button").Get(Global.GUI.Screen);
                if (btn != null) btn.Visible = uiOn;
                if (lbl != null) lbl.Visible = uiOn;
                if (btnPause != null) btnPause.Visible = uiOn;
            });
        }

        public void ReceiveStart()
        {
            // Does nothing if no script has called ScriptStart yet.
            if (OnStart != null) OnStart();
        }

        public void ReceiveSetCamera(int max, float offset)
        {
            if (ScreenId != null)
            {
                var camZ = Global.Session.CurrentCameraLocation.Z;
                var fov = Global.Camera.FieldOfView;
                // Half the visible width at the camera's distance is tan(fov/2)*camZ, plus the
                // offset. With fov π/2 and camZ 1000 that gives 1*1000+300 = 1300 using the
                // default offset, so screen 2 moves the camera to X -2*1300*2 = -5200.
                var visible = (float)(Math.Tan(fov / 2.0) * camZ) + offset;

                Global.Session.CurrentCameraLocation = new Microsoft.Xna.Framework.Vector3(-2f * visible * ScreenId.Value, Global.Session.CurrentCameraLocation.Y, Global.Session.CurrentCameraLocation.Z);
                // The camera position is also set directly, so the view moves right away.
                Global.Camera.Position = Global.Session.CurrentCameraLocation;
            }
        }

        public void ReceiveClearCamera(bool promptNow)
        {
            ScreenId = null;
            ReceiveSetCamera(0, 0);
            // When promptNow is set, a left click on the ID button is simulated so the ID prompt
            // opens at once.
            if (promptNow)
            {
                Global.Game.Invoker.Invoke(() =>
                {
                    var btn = ControlSelector.Parse("#massive-level-button").Get(Global.GUI.Screen);
                    if (btn != null)
                    {
                        btn.Events.Invoke("MouseLeftClick", btn);
                    }
                });
            }
        }

        public void ReceiveResetLevel()
        {
            Global.Game.Invoker.Invoke(() =>
            {
                // Objects and types are torn down and rebuilt from the level with their IDs kept,
                // because the fire-bullet command looks objects up by those IDs.
                Global.Objects.DestroyAll();
                Global.Types.DestroyAll();
                Global.Types.Clear();
                Global.Objects.AddRange(Global.Level.Objects.CreateInstancesPreserveID());
                // CreatingTypes is true only while the level types are being instantiated.
                ParticleTemplate.CreatingTypes = true;
                Global.Types.AddRange(Global.Level.Types.CreateInstancesPreserveID());
                ParticleTemplate.CreatingTypes = false;
                // Rerunning ScriptStart pauses the components again and waits for a new start
                // command.
                ScriptStart();
            });
        }

        public void ReceiveFireBullet(Guid objectId, int slotNo)
        {
            Global.Game.Invoker.Invoke(() =>
            {
                var ship = Global.Objects.Get(objectId);
                if (ship != null)
                {
                    GameplayHelp.ActivateSlotOverride((Ship)ship, slotNo);
                }
                else Console.WriteLine("Couldn't find object to fire bullet from. ID=" + objectId);
            });
        }

        public void ReceiveAdminStats(int players, int screens, int max)
        {
            PlayersCount = players;
            SetScreensCount = screens;
            MaxScreenId = max;
        }

        /// <summary>
        /// Messages with codes 1001, 1002, 1004, 1005 and 1006 are handled and return true to mark
        /// them consumed. Arguments start at msg[1], and bad text makes the Parse calls throw.
        /// CONNECTED returns false so normal handling still runs.
        /// </summary>
        public bool PreprocessClientMessage(bool tcp, Command cmd, string[] msg)
        {
            if (cmd == (Command)(1000 + 1))
            {
                var uiOn = bool.Parse(msg[1]);
                ReceiveGUIVisibilityChange(uiOn);
                return true;
            }
            else if (cmd == (Command)(1000 + 2))
            {
                var max = int.Parse(msg[1]);
                var offset = float.Parse(msg[2]);
                ReceiveSetCamera(max, offset);
                return true;
            }
            else if (cmd == (Command)(1000 + 4))
            {
                bool prompt = false;
                if (msg.Length > 1) prompt = bool.Parse(msg[1]);
                ReceiveClearCamera(prompt);
                return true;
            }
            else if (cmd == (Command)(1000 + 5))
            {
                ReceiveResetLevel();
                return true;
            }
            else if (cmd == (Command)(1000 + 6))
            {
                var players = int.Parse(msg[1]);
                var screens = int.Parse(msg[2]);
                var max = int.Parse(msg[3]);
                ReceiveAdminStats(players, screens, max);
                return true;
            }
            else if (cmd == Command.CONNECTED)
            {
                // Once connected, admin rights may have changed, so the admin button is offered
                // again while the bound session is active.
                if (MassiveSession != null && Global.Session == MassiveSession) AddAdminGUI();
                return false;
            }
            return false;
        }

        /// <summary>
        /// Server side. Most commands act only when IsRemoteAdmin accepts the sender, but every
        /// known code still returns true, so a rejected command is consumed too.
        /// </summary>
        public bool PreprocessServerMessage(IServerConnection client, bool tcp, Command cmd, string[] msg)
        {
            if (cmd == (Command)(1000 + 0))
            {
                lock (SetScreens)
                {
                    var screenId = int.Parse(msg[1]);

                    if (IsRemoteAdmin(client) && msg.Length > 2)
                    {
                        // An admin can pass a third field of true to reset MaxScreenId to -1
                        // before the comparison. For example, with a max of 5, an admin sending 2
                        // with true leaves the max at 2.
                        var adminOver = bool.Parse(msg[2]);
                        if (adminOver) MaxScreenId = -1;
                    }

                    if (screenId > MaxScreenId) MaxScreenId = screenId;
                    SetScreens.Add(client);
                }
                return true;
            }
            else if (cmd == (Command)(1000 + 1))
            {
                // The visibility message is rebroadcast unchanged to all clients.
                if (IsRemoteAdmin(client)) Global.Network.Server.Broadcast(msg);
                return true;
            }
            else if (cmd == (Command)(1000 + 2))
            {
                if (IsRemoteAdmin(client))
                {
                    CameraOffset = float.Parse(msg[1]);
                    // The stored offset and MaxScreenId are broadcast as command 1002, so every
                    // client places its own camera.
                    Global.Network.Server.Broadcast(1000 + 2, MaxScreenId, CameraOffset);
                }
                return true;
            }
            else if (cmd == (Command)(1000 + 3))
            {
                // Start runs only on the server here; nothing is broadcast.
                if (IsRemoteAdmin(client)) ReceiveStart();
                return true;
            }
            else if (cmd == (Command)(1000 + 4))
            {
                if (IsRemoteAdmin(client))
                {
                    lock (SetScreens)
                    {
                        // The optional prompt flag is passed on, and the set is cleared so every
                        // screen must report its ID again.
                        if (msg.Length > 1) Global.Network.Server.Broadcast(1000 + 4, msg[1]);
                        else Global.Network.Server.Broadcast(1000 + 4);
                        SetScreens.Clear();
                    }
                }
                return true;
            }
            else if(cmd == (Command)(1000 + 5))
            {
                if (IsRemoteAdmin(client))
                {
                    // The server resets its own level first and then tells every client to do the
                    // same.
                    ReceiveResetLevel();
                    Global.Network.Server.Broadcast(1000 + 5);
                }
                return true;
            }
            else if (cmd == (Command)(1000 + 6))
            {
                if (IsRemoteAdmin(client))
                {
                    var slotNo = 0;
                    // The slot number defaults to 0 when the message has no third field. The
                    // bullet is fired only on the server.
                    if (msg.Length > 2) slotNo = int.Parse(msg[2]);
                    ReceiveFireBullet(Guid.Parse(msg[1]), slotNo);
                }
                return true;
            }
            else if (cmd == (Command)(1000 + 7))
            {
                // The reply uses client code 1006 and carries the connected client count, the
                // number of reporting screens and MaxScreenId.
                if (IsRemoteAdmin(client)) client.SendData(PlazSharp.Network.Helpers.NetPack.Pack2(1000 + 6, Global.Network.Server.TCPServ.GetClientCount(), SetScreens.Count, MaxScreenId), false);
                return true;
            }
            return false;
        }

        public void PostprocessClientMessage(bool tcp, Command cmd, string[] msg) { }

        public void PostprocessServerMessage(IServerConnection client, bool tcp, Command cmd, string[] msg) { }

        private static bool IsRemoteAdmin(IServerConnection client)
        {
            // Besides connections the server marks as admin, a connection from this machine's own
            // IP counts as admin when this process is also a client, which covers a host playing
            // on the same machine.
            return Global.Network.Server.IsConnectionAdmin(client) || (Global.Network.IsClient && client.IP.Equals(PlazSharp.Network.Helpers.IPHelper.GetOwnIP()));
        }

        #endregion
    }
}
