/*
 * Each enabled update pushes the owning ship through GameplayHelp.ShipStrafe and reverses the
 * strafe direction when its absolute Y location reaches a threshold. Location and velocity come
 * from the owner's world component, which is looked up again whenever the owner changes.
 * CanCheckMax switches between watching for the threshold and waiting for the ship to come back
 * within MaxY, so each crossing flips direction only once.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Yargis;
using Yargis.Components;
using XEL;

namespace MassiveLevelMod
{
    [ComponentDescriptor(ComponentCategory = ComponentCategory.Attack, Description = "Automatically strafes a ship.", FriendlyName = "Auto Strafe (Massive Level Mod)")]
    public class AutoStrafeComponent : EntityComponent
    {
        #region Properties

        protected ComponentReferencer<WorldComponent> World;

        [Category("Auto Strafing")]
        [DefaultValue(1f)]
        [Description("Intensity of the strafe.")]
        public float Intensity { get; set; }

        [DefaultValue(0f)]
        [Description("Additional intensity of the strafe when moving in the wrong direction. (Additional intensity to correct strafing direction.)")]
        [Category("Auto Strafing")]
        public float IntensityOverage { get; set; }

        [Description("Maximum amount of additional time, in seconds, per strafe.")]
        [DefaultValue(0f)]
        [Category("Auto Strafing")]
        public float RandomStrafeAdjust { get; set; }

        /// <summary>
        /// Used for run-time checks.
        /// </summary>
        [Category("Auto Strafing")]
        [Description("If true, currently (or starts) strafing left.")]
        [DefaultValue(true)]
        public bool StrafeLeft { get; set; }

        /// <summary>
        /// If this is set, the ship will move only within this Y limit.
        /// </summary>
        [DefaultValue(100f)]
        [Category("Auto Strafing")]
        [Description("If set, the entity will not strafe if that would move its absolute Y location lower or higher than this.")]
        public float MaxY { get; set; }

        /// <summary>
        /// Used for run-time checks.
        /// </summary>
        protected float CurrentMaxY { get; set; }

        /// <summary>
        /// Used for run-time checks.
        /// </summary>
        protected bool CanCheckMax { get; set; }

        #endregion
        #region Constructors
        
        public AutoStrafeComponent() : base("AutoSrafe")
        {
            Intensity = 1;
            IntensityOverage = 0;
            RandomStrafeAdjust = 0;
            StrafeLeft = true;
            MaxY = 100;
            CurrentMaxY = 0;
            CanCheckMax = true;
        }

        /// <summary>
        /// Runtime state (StrafeLeft, CurrentMaxY, CanCheckMax) is copied as well, so a copy
        /// carries on from the same point in its strafe cycle.
        /// </summary>
        public AutoStrafeComponent(AutoStrafeComponent toCopy) : base(toCopy)
        {
            Intensity = toCopy.Intensity;
            IntensityOverage = toCopy.IntensityOverage;
            RandomStrafeAdjust = toCopy.RandomStrafeAdjust;
            StrafeLeft = toCopy.StrafeLeft;
            MaxY = toCopy.MaxY;
            CurrentMaxY = toCopy.CurrentMaxY;
            CanCheckMax = toCopy.CanCheckMax;
        }

        #endregion

        protected override void OnOwnerChanged()
        {
            base.OnOwnerChanged();

            // Update reads World.Value on every enabled tick, so an owner must be set before the
            // component updates.
            World = new ComponentReferencer<WorldComponent>(CompNames.WORLD, Owner);
        }

        public override IEntityComponent Copy()
        {
            return new AutoStrafeComponent(this);
        }

        #region Methods

        public override void Update()
        {
            if (Enabled)
            {
                var absY = Math.Abs(World.Value.Location.Y);

                var curVelocity = World.Value.Velocity.Y;

                var strafeIntens = Intensity;

                // Intensity is raised only when the Y velocity opposes the chosen direction. For
                // example, with Intensity 1, IntensityOverage 0.5, velocity 2 and StrafeLeft true,
                // the strafe uses 1.5. At zero velocity no overage is added.
                if (curVelocity > 0 && StrafeLeft || curVelocity < 0 && !StrafeLeft) strafeIntens += IntensityOverage;

                if (CanCheckMax)
                {
                    // CurrentMaxY starts at 0, so the first check always succeeds. That first
                    // check flips the starting direction and sets the real threshold to MaxY plus
                    // a random extra from Rand.Float(RandomStrafeAdjust).
                    if (absY >= CurrentMaxY)
                    {
                        CurrentMaxY = MaxY + Rand.Float(RandomStrafeAdjust);
                        StrafeLeft = !StrafeLeft;
                        CanCheckMax = false;
                    }
                }
                else if (absY <= MaxY)
                {
                    // Re-arming waits for absY to drop to MaxY rather than CurrentMaxY. This keeps
                    // the direction from flipping again on every tick while the ship is still past
                    // the threshold.
                    CanCheckMax = true;
                }

                GameplayHelp.ShipStrafe((Ship)Owner, StrafeLeft, strafeIntens);
            }
        }

        #endregion
    }
}
