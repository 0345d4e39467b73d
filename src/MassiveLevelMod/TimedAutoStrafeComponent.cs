using System.ComponentModel;
using XEL;
using Yargis;
using Yargis.Components;

namespace MassiveLevelMod
{
    /// <summary>
    /// Automatically strafes a ship. This ship will only work for chases and whatnot at the moment
    /// </summary>
    [ComponentDescriptor(FriendlyName = "Timed Auto Strafe (Massive Level Mod)", Description = "Automatically strafes a ship (timed)",
        ComponentCategory = ComponentCategory.Miscellaneous)]
    public class TimedAutoStrafeComponent
        : EntityComponent
    {
        /// <summary>
        /// Intensity of the strafe to be applied per update cycle.
        /// </summary>
        [Category("Auto Strafing")]
        [Description("Intensity of the strafe to be applied.")]
        [DefaultValue(1f)]
        public float Intensity
        {
            get;
            set;
        }

        /// <summary>
        /// The amount of time, in seconds, that each strafe should take.
        /// </summary>
        [DefaultValue(1f)]
        [Description("Time, in seconds, per strafe.")]
        [Category("Auto Strafing")]
        public float StrafeTime
        {
            get;
            set;
        }

        /// <summary>
        /// The amount of time, in seconds, that *may* be added either way to the given strafe time (random).
        /// </summary>
        [Description("Maximum amount of additional time, in seconds, per strafe.")]
        [DefaultValue(0f)]
        [Category("Auto Strafing")]
        public float RandomStrafeTime
        {
            get;
            set;
        }

        [Category("Auto Strafing")]
        [DefaultValue(true)]
        [Description("If true, currently (or starts) strafing left.")]
        public bool StrafeLeft
        {
            get;
            set;
        }

        /// <summary>
        /// The amount of time that has elapsed so far
        /// </summary>
        protected float ElapsedStrafeTime
        {
            get;
            set;
        }

        /// <summary>
        /// True if this is the first run; false otherwise
        /// </summary>
        protected bool IsFirstRun
        {
            get;
            set;
        }

        public TimedAutoStrafeComponent()
            : base("TimedAutoSrafe")
        {
            Intensity = 1f;
            StrafeTime = 1f;
            RandomStrafeTime = 0f;
            StrafeLeft = true;
            ElapsedStrafeTime = 0f;
            IsFirstRun = true;
        }

        public TimedAutoStrafeComponent(TimedAutoStrafeComponent toCopy)
            : base(toCopy)
        {
            Intensity = toCopy.Intensity;
            StrafeTime = toCopy.StrafeTime;
            RandomStrafeTime = toCopy.RandomStrafeTime;
            StrafeLeft = toCopy.StrafeLeft;
            // Runtime timer and first-run state are copied too, so a copy continues the current
            // leg rather than starting over.
            ElapsedStrafeTime = toCopy.ElapsedStrafeTime;
            IsFirstRun = toCopy.IsFirstRun;
        }

        public override IEntityComponent Copy()
        {
            return new TimedAutoStrafeComponent(this);
        }

        public override void Update()
        {
            if (Enabled)
            {
                // The timer only advances while enabled, so disabling the component pauses the
                // current leg.
                ElapsedStrafeTime += Xel.DeltaTime;

                float time = StrafeTime;
                if (!IsFirstRun)
                {
                    // After the first direction change, each leg lasts twice StrafeTime, so with
                    // StrafeTime 1 the first leg runs 1 second and every later leg runs 2 seconds.
                    time *= 2f;
                }

                if (ElapsedStrafeTime >= time)
                {
                    ElapsedStrafeTime = 0f;
                    if (RandomStrafeTime != 0f)
                    {
                        // Starting the timer below zero delays the next switch by the random
                        // amount, so with RandomStrafeTime 0.5 a leg can run up to half a second
                        // longer.
                        ElapsedStrafeTime = -Rand.Float(RandomStrafeTime);
                    }
                    StrafeLeft = !StrafeLeft;
                    IsFirstRun = false;
                }
                // The owner must be a Ship, or this cast throws; the strafe is applied on every
                // enabled update, including the one that flips direction.
                GameplayHelp.ShipStrafe((Ship)Owner, StrafeLeft, Intensity);
            }
        }
    }
}
