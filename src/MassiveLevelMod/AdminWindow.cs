/*
 * Builds the admin window of the massive level mod: a grid of buttons, labels, text boxes and one
 * check box, all working on the shared MassiveLevelMod.Instance. Most action buttons follow one
 * pattern. On a network client they send a numbered message (1000 through 1007) to the server.
 * Otherwise they call the matching Receive method or property on the instance directly, so one
 * window serves a client, a server or a local game. Labels and text boxes hook OnUpdate to poll or
 * push state on every update, and they write text or color only when it changed. FireWeapon is the
 * shared click path of the two fire buttons.
 */
using System;
using System.Reflection;
using XEL;
using XEL.GUI;
using XEL.GUI.Controls;

namespace MassiveLevelMod
{
    /// <summary>
    /// Creates / Maintains an admin window - ONLY for players (not headless clients)
    /// </summary>
    static class AdminWindow
    {
        /// <summary>
        /// Called to create an admin window
        /// </summary>
        /// <returns>The new admin window</returns>
        public static Window CreateAdminWindow()
        {
            // The window is sized and placed with fractional scalars, so it keeps its proportion
            // of the screen rather than a fixed pixel size.
            Window adminWindow = new Window()
            {
                Name = "massive-admin-window",
                Title = "Massive Level Admin",
                Style = new Style()
                {
                    Size = new Scalar2(Scalar._75, Scalar._75),
                    Location = new Scalar2(Scalar.Pct(0.125f), Scalar.Pct(0.125f))
                }
            };
            // The executing assembly's version is appended after a space, so the title shows which
            // build of the mod is running.
            adminWindow.Title = adminWindow.Title + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // UI On button
            Button uiOnBtn = new Button()
            {
                Name = "ui-on-button",
                Style = new Style()
                {
                    Location = new Scalar2(10, 10),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "GUI ON"
                }
            };
            // On a client the visibility flag travels as message 1001 with a bool. On a server or
            // local game the same flag goes straight to ReceiveGUIVisibilityChange, so both paths
            // carry the same value.
            uiOnBtn.Events.OnLeftClick += new ControlEventHandler((ctrl) =>
                {
                    if (Yargis.Global.Network.IsClient)
                    {
                        Yargis.Global.Network.Client.SendToServer(1001, true);
                    }
                    else
                    {
                        MassiveLevelMod.Instance.ReceiveGUIVisibilityChange(true);
                    }
                });
            adminWindow.Add(uiOnBtn);

            // UI Off button
            Button uiOffBtn = new Button()
            {
                Name = "ui-off-button",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0.25f, 20f), 10),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "GUI OFF"
                }
            };
            uiOffBtn.Events.OnLeftClick += new ControlEventHandler((ctrl) =>
                {
                    if (Yargis.Global.Network.IsClient)
                    {
                        Yargis.Global.Network.Client.SendToServer(1001, false);
                    }
                    else
                    {
                        MassiveLevelMod.Instance.ReceiveGUIVisibilityChange(false);
                    }
                });
            adminWindow.Add(uiOffBtn);

            // Start button
            Button startBtn = new Button()
            {
                Name = "start-button",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0f, 10f), 50),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "START"
                }
            };
            // Start sends message 1003 with no payload, matching the argument-free local call to
            // ReceiveStart.
            startBtn.Events.OnLeftClick += new ControlEventHandler((ctrl) =>
                {
                    if (Yargis.Global.Network.IsClient)
                    {
                        Yargis.Global.Network.Client.SendToServer(1003);
                    }
                    else
                    {
                        MassiveLevelMod.Instance.ReceiveStart();
                    }
                });
            adminWindow.Add(startBtn);

            // Set cameras button
            Button setCamBtn = new Button()
            {
                Name = "set-cam-button",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0.25f, 20f), 50),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "SET CAMS"
                }
            };
            setCamBtn.Events.OnLeftClick += new ControlEventHandler((ctrl) =>
                {
                    if (Yargis.Global.Network.IsClient)
                    {
                        // Only CameraOffset is sent here. The screen id is not part of message
                        // 1002, unlike the local call, which needs it.
                        Yargis.Global.Network.Client.SendToServer(1002,
                            MassiveLevelMod.Instance.CameraOffset);
                    }
                    else
                    {
                        // On a server or local game the click does nothing until ScreenId has a
                        // value, because ReceiveSetCamera needs a concrete id.
                        if (MassiveLevelMod.Instance.ScreenId != null)
                        {
                            MassiveLevelMod.Instance.ReceiveSetCamera(MassiveLevelMod.Instance.ScreenId.Value,
                                MassiveLevelMod.Instance.CameraOffset);
                        }
                    }
                });
            adminWindow.Add(setCamBtn);

            // Max cam label
            Label maxCamLabel = new Label()
            {
                Name = "max-cam-label",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0.5f, 30f), 50),
                    Size = new Scalar2(Scalar._50, 30),
                    TextValue = "MAX ID: / NUM SET: "
                }
            };
            // This runs on every update, so the label tracks MaxScreenId and the set-screen count
            // without any explicit refresh.
            maxCamLabel.Events.OnUpdate += new ControlEventHandler((ctrl) =>
                {
                    string message = "MAX ID: ";
                    // MaxScreenId is read while holding the lock on SetScreens, so the read is
                    // serialized with any other code that locks that same object.
                    lock (MassiveLevelMod.Instance.SetScreens)
                    {
                        message += MassiveLevelMod.Instance.MaxScreenId;
                    }
                    message += " / NUM SET: ";
                    // A SetScreensCount value is preferred when present. Only when it is null does
                    // the label fall back to counting the local SetScreens collection. For
                    // example, a count of 5 together with 3 local entries shows "NUM SET: 5".
                    if (MassiveLevelMod.Instance.SetScreensCount != null)
                    {
                        message += MassiveLevelMod.Instance.SetScreensCount.Value.ToString();
                    }
                    else
                    {
                        message += MassiveLevelMod.Instance.SetScreens.Count.ToString();
                    }
                    // The text is assigned only when it differs, so an unchanged string is not set
                    // again on every update.
                    if (message != maxCamLabel.Text)
                    {
                        maxCamLabel.Text = message;
                    }
                });
            adminWindow.Add(maxCamLabel);

            // Renumber max cam button
            Button renumberMaxCam = new Button()
            {
                Name = "renumber-max-button",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0f, 10f), 90),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "RENUMBER MAX"
                }
            };
            renumberMaxCam.Events.OnLeftClick += new ControlEventHandler((ctrl) =>
                {
                    // The prompt is a separate 300 by 200 dialog on the GUI screen. Its answer
                    // arrives later through OnDialogResponse, not as a return value.
                    DialogWindow window = DialogWindow.Prompt(Yargis.Global.GUI.Screen,
                        "Enter ID", "Enter new max ID.", 300, 200);
                    window.Events.OnDialogResponse += new ControlEventHandler((ctrl2) =>
                        {
                            // ResponseBool false, such as a cancelled dialog, leaves the max id
                            // untouched.
                            if (window.ResponseBool)
                            {
                                try
                                {
                                    // Parse throws on bad input, and both exceptions are swallowed
                                    // below, so bad input does nothing. For example, "abc" throws
                                    // FormatException and "3000000000" throws OverflowException,
                                    // and either way nothing is sent or set.
                                    int val = Int32.Parse(window.PromptBox.Text);
                                    if (Yargis.Global.Network.IsClient)
                                    {
                                        // Message 1000 carries the new max id plus a true flag.
                                        // Locally the value is assigned straight to MaxScreenId.
                                        Yargis.Global.Network.Client.SendToServer(
                                            1000, val, true);
                                    }
                                    else
                                    {
                                        MassiveLevelMod.Instance.MaxScreenId = val;
                                    }
                                }
                                catch (FormatException) { }
                                catch (OverflowException) { }
                            }
                        });
                });
            adminWindow.Add(renumberMaxCam);

            // Clear cam button
            Button clearCamBtn = new Button()
            {
                Name = "clear-cam-button",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0.25f, 20f), 90),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "CLEAR CAMS"
                }
            };

            clearCamBtn.Events.OnLeftClick += new ControlEventHandler((ctrl) =>
                {
                    // Clear and prompt share message 1004. Clear sends it with no argument, while
                    // prompt adds true, matching ReceiveClearCamera(false) and
                    // ReceiveClearCamera(true) on the local path.
                    if (Yargis.Global.Network.IsClient)
                    {
                        Yargis.Global.Network.Client.SendToServer(1004);
                    }
                    else
                    {
                        // As with SET CAMS, the local path is skipped while ScreenId is null.
                        if (MassiveLevelMod.Instance.ScreenId != null)
                        {
                            MassiveLevelMod.Instance.ReceiveClearCamera(false);
                        }
                    }
                });
            adminWindow.Add(clearCamBtn);

            // Prompt cam button
            Button promptCamBtn = new Button()
            {
                Name = "prompt-cam-button",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0.5f, 30f), 90),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "PROMPT CAMS"
                }
            };

            promptCamBtn.Events.OnLeftClick += new ControlEventHandler((ctrl) =>
                {
                    if (Yargis.Global.Network.IsClient)
                    {
                        // The true argument is what tells 1004 apart from a plain clear; the local
                        // path passes the same true to ReceiveClearCamera.
                        Yargis.Global.Network.Client.SendToServer(1004, true);
                    }
                    else
                    {
                        if (MassiveLevelMod.Instance.ScreenId != null)
                        {
                            MassiveLevelMod.Instance.ReceiveClearCamera(true);
                        }
                    }
                });
            adminWindow.Add(promptCamBtn);

            // Reset level controls
            Button resetLevelBtn = new Button()
            {
                Name = "reset-level-button",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0f, 10f), 130),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "RESET LEVEL"
                }
            };
            resetLevelBtn.Events.OnLeftClick += new ControlEventHandler((ctrl) =>
                {
                    if (Yargis.Global.Network.IsClient)
                    {
                        // Reset level sends message 1005 with no payload, matching the
                        // argument-free ReceiveResetLevel.
                        Yargis.Global.Network.Client.SendToServer(1005);
                    }
                    else
                    {
                        MassiveLevelMod.Instance.ReceiveResetLevel();
                    }
                });
            adminWindow.Add(resetLevelBtn);

            // Track check box / text
            CheckBox trackCb = new CheckBox()
            {
                Name = "track-check",
                Group = "checkbox",
                Style =
                {
                    Location = new Scalar2(new Scalar(0.25f, 20f), 130)
                },
                IsChecked = MassiveLevelMod.Instance.TrackCamera
            };
            // The check box starts from TrackCamera's value at construction. After that each
            // change is copied back into TrackCamera, so the two stay in step as long as nothing
            // else changes TrackCamera.
            trackCb.Events.OnCheckChanged += new ControlEventHandler((ctrl) => 
            {
                MassiveLevelMod.Instance.TrackCamera = (ctrl as CheckBox).IsChecked;
            });
            adminWindow.Add(trackCb);

            // The label is placed 10 pixels right of the check box's right edge. That edge is read
            // once, here, so later changes to the check box's size do not move the label.
            Label trackLabel = new Label()
            {
                Group = "label-left",
                Style =
                {
                    Location = new Scalar2(trackCb.CascadedStyle.Rectangle.Right + 10, trackCb.Style.Y),
                    Size = new Scalar2(500, 30),
                    TextValue = "Track camera to logo"
                }
            };
            adminWindow.Add(trackLabel);

            //=================
            // Fire weapons
            //=================
            TextBox slotTxt = new TextBox()
            {
                Name = "slot-text"
            };
            Button fireHawktailBtn = new Button()
            {
                Name = "fire-hawktail-button",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0f, 10f), 170),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "FIRE HAWKTAIL"
                }
            };
            fireHawktailBtn.Events.OnLeftClick += new ControlEventHandler((ctrl) => 
            {
                // The slot text is read inside FireWeapon at click time, not when the handler is
                // attached, so edits made after the window opens take effect.
                FireWeapon("Hawktail", slotTxt);
            });
            adminWindow.Add(fireHawktailBtn);

            Button fireMukilBtn = new Button()
            {
                Name = "fire-mukla-button",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0.25f, 20f), 170),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "FIRE AMUKIL"
                }
            };
            fireMukilBtn.Events.OnLeftClick += new ControlEventHandler((ctrl) =>
            {
                FireWeapon("Amukil", slotTxt);
            });
            adminWindow.Add(fireMukilBtn);

                #region SlotLabel
            Label slotLabel = new Label()
            {
                Name = "slot-label",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0.5f, 30f), 170),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "SLOT:"
                }
            };
            adminWindow.Add(slotLabel);
            // The slot box starts at "0", which parses to slot 0, so the fire buttons work without
            // the user typing anything.
            slotTxt.Style = new Style()
            {
                Location = new Scalar2(new Scalar(0.75f, 40f), 170),
                Size = new Scalar2(Scalar._25, 30),
                TextValue = "0"
            };
            adminWindow.Add(slotTxt);
                #endregion
            //=================
            // End fire weapons
            //=================

            // Offset controls
            #region Offset
            Label offsetLabel = new Label()
            {
                Name = "offset-label",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0f, 10f), 210),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "Offset (default=200):"
                }
            };
            adminWindow.Add(offsetLabel);

            TextBox offsetTxt = new TextBox()
            {
                Name = "offset-text",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0.25f, 20f), 210),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "200"
                }
            };
            // The text is parsed on every update. While it parses, CameraOffset is overwritten
            // with the parsed value each time. For example, "250" gives 250f.
            offsetTxt.Events.OnUpdate += new ControlEventHandler((ctrl) => 
            {
                float value;
                // On bad text such as "20x", CameraOffset keeps its last good value and the box
                // turns red until the text parses again.
                if (Single.TryParse(offsetTxt.Text, out value))
                {
                    MassiveLevelMod.Instance.CameraOffset = value;
                    // The color is set only when it differs, so the style is not rewritten on
                    // every update.
                    if (HSL.White != offsetTxt.Style.TextColor)
                    {
                        offsetTxt.Style.TextColor = HSL.White;
                    }
                }
                else
                {
                    if (HSL.Red != offsetTxt.Style.TextColor)
                    {
                        offsetTxt.Style.TextColor = HSL.Red;
                    }
                }
            });
            adminWindow.Add(offsetTxt);
            #endregion

            // Zoom controls
            #region Zoom
            Label zoomLabel = new Label()
            {
                Name = "zoom-label",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0f, 10f), 250),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "Zoom (default=1500):"
                }
            };
            adminWindow.Add(zoomLabel);

            TextBox zoomTxt = new TextBox()
            {
                Name = "zoom-text",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0.25f, 20f), 250),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "1500"
                }
            };
            // While the zoom text parses, its value is written to the camera's Z on every update,
            // so it overrides any other change to Z made between updates.
            zoomTxt.Events.OnUpdate += new ControlEventHandler((ctrl) =>
            {
                float value;
                if (Single.TryParse(zoomTxt.Text, out value))
                {
                    Yargis.Global.Session.CurrentCameraLocation.Z = value;
                    if (HSL.White != zoomTxt.Style.TextColor)
                    {
                        zoomTxt.Style.TextColor = HSL.White;
                    }
                }
                else
                {
                    // An unparsable zoom leaves the camera Z as it was and marks the box red, in
                    // the same way as the offset box.
                    if (HSL.Red != zoomTxt.Style.TextColor)
                    {
                        zoomTxt.Style.TextColor = HSL.Red;
                    }
                }
            });
            adminWindow.Add(zoomTxt);
            #endregion

            Button requestStatsButton = new Button()
            {
                Name = "request-stats-button",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0f, 10f), 290),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "REQUEST STATS"
                }
            };
            // Stats are requested only from a client with message 1007. On a server or local game
            // the click has no effect, and the players label uses other sources there.
            requestStatsButton.Events.OnLeftClick += new ControlEventHandler((ctrl) =>
            {
                if (Yargis.Global.Network.IsClient)
                {
                    Yargis.Global.Network.Client.SendToServer(1007);
                }
            });
            adminWindow.Add(requestStatsButton);

            Label playersLabel = new Label()
            {
                Name = "zoom-label",
                Style = new Style()
                {
                    Location = new Scalar2(new Scalar(0.25f, 20f), 290),
                    Size = new Scalar2(Scalar._25, 30),
                    TextValue = "Players: "
                }
            };
            playersLabel.Events.OnUpdate += new ControlEventHandler((ctrl) =>
                {
                    string text = "Players: ";
                    // Sources are tried in order: a PlayersCount value first, then the server's
                    // TCP client count, then "(Local)" when neither client nor server. A client
                    // without a PlayersCount value shows just "Players: ". For example, a server
                    // with 4 TCP clients and no stats shows "Players: 4 (Server)".
                    if (MassiveLevelMod.Instance.PlayersCount != null)
                    {
                        text += MassiveLevelMod.Instance.PlayersCount.Value.ToString() + " (Stats)";
                    }
                    else if (Yargis.Global.Network.IsServer)
                    {
                        text += Yargis.Global.Network.Server.TCPServ.GetClientCount() + " (Server)";
                    }
                    else if (!Yargis.Global.Network.IsClient)
                    {
                        text += "(Local)";
                    }
                    if (playersLabel.Text != text)
                    {
                        playersLabel.Text = text;
                    }
                });
            adminWindow.Add(playersLabel);

            return adminWindow;
        }

        private static void FireWeapon(string name, TextBox slotTxt)
        {
            // The slot is checked before the object lookup, so a bad slot alerts without searching
            // for the object.
            int slot = 0;
            // Any text that TryParse rejects, such as "x" or an out-of-range number, shows an
            // alert and stops before anything is fired.
            if (!Int32.TryParse(slotTxt.Text, out slot))
            {
                DialogWindow.Alert(Yargis.Global.GUI.Screen, "Bad slot id",
                    "Try entering 0 for slot ID", 300, 300);
                return;
            }

            // The weapon object is found by its name at each click, so it must already exist when
            // the button is pressed; otherwise an alert names the missing object.
            var obj = Yargis.Global.Objects.GetByName(name);
            if (obj == null)
            {
                DialogWindow.Alert(Yargis.Global.GUI.Screen, "Couldn't locate object", 
                    "Couldn't find \"" + name + "\".", 300, 300);
                return;
            }

            if (Yargis.Global.Network.IsClient)
            {
                // The server receives the object's ID and the slot as message 1006. Locally the
                // same pair goes to ReceiveFireBullet.
                Yargis.Global.Network.Client.SendToServer(
                    1006, obj.ID, slot);
            }
            else
            {
                MassiveLevelMod.Instance.ReceiveFireBullet(obj.ID, slot);
            }
        }
    }
}
