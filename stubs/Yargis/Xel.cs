// Stand-in for the Yargis game's XEL engine: its clock, random numbers and entity extensions.
using System;
using System.Linq;
using Yargis;

namespace XEL
{
    /// <summary>
    /// The engine's clock.
    /// </summary>
    public static class Xel
    {
        /// <summary>
        /// Seconds of this frame.
        /// </summary>
        public static float DeltaTime { get; set; }
    }

    public static class Rand
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// A random number in [0, max).
        /// </summary>
        public static float Float(float max)
        {
            return (float)random.NextDouble() * max;
        }
    }
}

namespace XEL.Extensions
{
    public static class EntityExtensions
    {
        /// <summary>
        /// The entity's first component of type T, or null.
        /// </summary>
        public static T GetComp<T>(this Entity entity) where T : class
        {
            return entity.Components.OfType<T>().FirstOrDefault();
        }
    }
}
