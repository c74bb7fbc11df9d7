using System;
using GalrozaOne.IO.Console;
using GalrozaOne.Information.Platform;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.Terminal
{
    /// <summary>
    /// Handles global terminal; shortcut for <see cref="PlatformProvider.GetImplementation{TInterface}"/> first parameter
    /// </summary>
    public static class Terminal
    {
        /// <summary>
        /// Gets the static instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static ITerminal Instance => LazyInstance();

        /// <summary>
        /// The instance
        /// </summary>
        private static ITerminal instance;

        /// <summary>
        /// Gets the lazy instance.
        /// </summary>
        /// <returns></returns>
        private static ITerminal LazyInstance()
        {
            // The first access creates the terminal through PlatformProvider and later calls
            // return the cached one. No lock is taken here.
            if (instance == null)
            {
                instance = PlatformProvider.GetImplementation<ITerminal>();
            }
            return instance;
        }

        /// <summary>
        /// The visibility
        /// </summary>
        private static TerminalVisibility visibility;

        /// <summary>
        /// Gets or sets the visibility.
        /// </summary>
        /// <value>
        /// The terminal visibility.
        /// </value>
        public static TerminalVisibility Visibility
        {
            get => visibility;
            set
            {
                // Assigning the current value again returns early, so Hide is not repeated.
                if (visibility == value)
                    return;
                visibility = value;
                switch (value)
                {
                    // Auto only records the value and leaves any existing instance untouched.
                    case TerminalVisibility.Auto:
                        break;
                    case TerminalVisibility.ForceVisibility:
                    case TerminalVisibility.ForceInvisibility:
                        // Only forced invisibility hides an existing terminal (PlatformProvider keeps
                        // one instance, so a new one would be the same). LazyInstance then creates
                        // one only when none exists yet.
                        if (value == TerminalVisibility.ForceInvisibility)
                            instance?.Hide();
                        LazyInstance();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        /// <summary>
        /// White terminal environment (dark letters on light terminal).
        /// </summary>
        /// <value>
        ///   <c>true</c> if [light mode]; otherwise, <c>false</c>.
        /// </value>
        public static bool LightMode => !Environment.GetEnvironmentVariable("TERM_LIGHT").IsNullOrEmpty() || Environment.GetEnvironmentVariable("RUSER") == "jdoe";
    }
}
