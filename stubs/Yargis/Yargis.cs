// Stand-in for the Yargis game: its globals, mods, session, frame, entities, camera and gameplay help.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using NLua;
using XEL;
using XEL.Extensions;
using XEL.GUI;
using Yargis.Components;
using Yargis.Network;

namespace Yargis
{
    public abstract class YargisMod
    {
        public abstract string Name { get; }

        public abstract string Description { get; }

        public virtual void Load()
        {
        }

        public virtual void LoadLua(Lua lua)
        {
        }

        public virtual void Update()
        {
        }
    }

    public static class Global
    {
        static Global()
        {
            Game = new YargisGame();
            GUI = new GUIManager();
            Session = new GameSession();
            Types = new EntityCollection();
            Level = new Level();
            Camera = new Camera();
            Network = new NetworkManager();
        }

        public static GameSession Session { get; set; }

        /// <summary>
        /// The session's objects.
        /// </summary>
        public static EntityCollection Objects
        {
            get { return Session.Objects; }
        }

        public static EntityCollection Types { get; set; }

        /// <summary>
        /// The level as loaded.
        /// </summary>
        public static Level Level { get; set; }

        public static YargisGame Game { get; set; }

        public static GUIManager GUI { get; set; }

        public static Camera Camera { get; set; }

        public static NetworkManager Network { get; set; }

        /// <summary>
        /// True only on a headless game.
        /// </summary>
        public static bool NoGraphics { get; set; }
    }

    public class GameSession
    {
        public Vector3 CurrentCameraLocation = new Vector3(0, 0, 1500);

        public GameSession()
        {
            Objects = new EntityCollection();
        }

        public EntityCollection Objects { get; private set; }
    }

    public class Level
    {
        public Level()
        {
            Objects = new EntityCollection();
            Types = new EntityCollection();
        }

        public EntityCollection Objects { get; private set; }

        public EntityCollection Types { get; private set; }
    }

    public class YargisGame
    {
        public YargisGame()
        {
            CenterText = new CenterText();
            Invoker = new Invoker();
            Mods = new List<YargisMod>();
        }

        public CenterText CenterText { get; private set; }

        public Invoker Invoker { get; private set; }

        public List<YargisMod> Mods { get; private set; }

        /// <summary>
        /// One frame: updates the session's enabled components, then the mods, then the screen's controls.
        /// </summary>
        public void Frame()
        {
            Xel.DeltaTime = 1f / 60f;
            foreach (var obj in Global.Objects.ToArray())
            {
                foreach (var comp in new List<IEntityComponent>(obj.Components))
                {
                    if (comp.Enabled) comp.Update();
                }
            }
            foreach (var mod in Mods.ToArray()) mod.Update();
            if (Global.GUI.Screen != null) Global.GUI.Screen.Update();
        }
    }

    public class CenterText
    {
        public string Text { get; private set; }

        public void SetText(string text, TimeSpan duration)
        {
            Text = text;
        }
    }

    /// <summary>
    /// Runs an action on the game's thread: here, at once.
    /// </summary>
    public class Invoker
    {
        public void Invoke(Action action)
        {
            action();
        }
    }

    public class Camera
    {
        /// <summary>
        /// In radians.
        /// </summary>
        public float FieldOfView { get; set; }

        public Vector3 Position { get; set; }
    }

    public class Entity
    {
        public Entity()
        {
            ID = Guid.NewGuid();
            Components = new EntityComponentList(this);
        }

        public string Name { get; set; }

        public Guid ID { get; set; }

        public EntityComponentList Components { get; private set; }
    }

    public class Ship : Entity
    {
        /// <summary>
        /// The slot that ActivateSlotOverride fired last.
        /// </summary>
        public int? FiredSlot { get; set; }
    }

    /// <summary>
    /// An entity's components: adding one makes the entity its owner.
    /// </summary>
    public class EntityComponentList : Collection<IEntityComponent>
    {
        private readonly Entity owner;

        public EntityComponentList(Entity owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, IEntityComponent item)
        {
            base.InsertItem(index, item);
            item.Owner = owner;
        }
    }

    public class EntityCollection : List<Entity>
    {
        public Entity GetByName(string name)
        {
            return Find((entity) => entity.Name == name);
        }

        public Entity Get(Guid id)
        {
            return Find((entity) => entity.ID == id);
        }

        public void DestroyAll()
        {
            Clear();
        }

        /// <summary>
        /// A copy of each entity, each component through its own Copy(), keeping ID and name.
        /// </summary>
        public List<Entity> CreateInstancesPreserveID()
        {
            var copies = new List<Entity>();
            foreach (var entity in this)
            {
                var copy = (Entity)Activator.CreateInstance(entity.GetType());
                copy.ID = entity.ID;
                copy.Name = entity.Name;
                foreach (var comp in entity.Components) copy.Components.Add(comp.Copy());
                copies.Add(copy);
            }
            return copies;
        }
    }

    public static class GameplayHelp
    {
        /// <summary>
        /// Pushes the ship's velocity along Y by intensity, negative to the left.
        /// </summary>
        public static void ShipStrafe(Ship ship, bool left, float intensity)
        {
            var world = ship.GetComp<WorldComponent>();
            var velocity = world.Velocity;
            velocity.Y += left ? -intensity : intensity;
            world.Velocity = velocity;
        }

        /// <summary>
        /// Fires the ship's weapon in that slot.
        /// </summary>
        public static void ActivateSlotOverride(Ship ship, int slot)
        {
            ship.FiredSlot = slot;
            Console.WriteLine(ship.Name + " fires slot " + slot);
        }
    }
}

namespace Yargis.Editor
{
    public static class ParticleTemplate
    {
        public static bool CreatingTypes { get; set; }
    }
}

namespace Yargis.GUI.Screens
{
    public class CombatScreen : Screen
    {
    }
}
