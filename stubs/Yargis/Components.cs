// Stand-in for the Yargis game's entity components: the base, the world (position) component and the AIs.
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using XEL;

namespace Yargis.Components
{
    public interface IEntityComponent
    {
        string Name { get; }

        bool Enabled { get; set; }

        Entity Owner { get; set; }

        IEntityComponent Copy();

        void Update();
    }

    public abstract class EntityComponent : IEntityComponent
    {
        private Entity owner;

        protected EntityComponent(string name)
        {
            Name = name;
            Enabled = true;
        }

        protected EntityComponent(EntityComponent toCopy)
        {
            Name = toCopy.Name;
            Enabled = toCopy.Enabled;
        }

        public string Name { get; private set; }

        public bool Enabled { get; set; }

        public Entity Owner
        {
            get { return owner; }
            set
            {
                owner = value;
                OnOwnerChanged();
            }
        }

        protected virtual void OnOwnerChanged()
        {
        }

        public abstract IEntityComponent Copy();

        public virtual void Update()
        {
        }
    }

    /// <summary>
    /// The owner's component of a name.
    /// </summary>
    public class ComponentReferencer<T> where T : class, IEntityComponent
    {
        private readonly string name;
        private readonly Entity owner;

        public ComponentReferencer(string name, Entity owner)
        {
            this.name = name;
            this.owner = owner;
        }

        public T Value
        {
            get { return owner.Components.FirstOrDefault((comp) => comp.Name == name) as T; }
        }
    }

    public static class CompNames
    {
        public const string WORLD = "World";
    }

    /// <summary>
    /// Where an entity is and how it moves.
    /// </summary>
    public class WorldComponent : EntityComponent
    {
        public WorldComponent()
            : base(CompNames.WORLD)
        {
        }

        public Vector3 Location { get; set; }

        public Vector3 Velocity { get; set; }

        public override IEntityComponent Copy()
        {
            return (IEntityComponent)MemberwiseClone();
        }

        public override void Update()
        {
            Location += Velocity * Xel.DeltaTime;
        }
    }

    public class AIComponent : EntityComponent
    {
        public AIComponent()
            : base("AI")
        {
        }

        public override IEntityComponent Copy()
        {
            return (IEntityComponent)MemberwiseClone();
        }
    }

    public class BozoAIComponent : EntityComponent
    {
        public BozoAIComponent()
            : base("BozoAI")
        {
        }

        public override IEntityComponent Copy()
        {
            return (IEntityComponent)MemberwiseClone();
        }
    }

    public enum ComponentCategory
    {
        Attack,
        Miscellaneous
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentDescriptorAttribute : Attribute
    {
        public ComponentCategory ComponentCategory { get; set; }

        public string Description { get; set; }

        public string FriendlyName { get; set; }
    }
}
