using System;
using Microsoft.Xna.Framework;
using NLua;
using Yargis;
using Yargis.GUI.Screens;

namespace Example
{
    /// <summary>
    /// Does the game's part: sets up the stand-in game, loads the mod and runs the Lua level script named on the command line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- LEVEL.lua");
                return 2;
            }

            Global.Session = new GameSession();
            Global.GUI.Screen = new CombatScreen();
            Global.Camera = new Camera() { FieldOfView = MathHelper.PiOver4 };

            var mod = new MassiveLevelMod.MassiveLevelMod();
            Global.Game.Mods.Add(mod);
            mod.Load();
            Console.WriteLine("Loaded " + mod.Name + ": " + mod.Description);

            using (var lua = new Lua())
            {
                lua.LoadCLRPackage();
                mod.LoadLua(lua);
                lua.DoFile(args[0]);
            }
            return 0;
        }
    }
}
