/*
 * Holds a lazily created, process-wide console implementation obtained from PlatformProvider,
 * together with a visibility setting. Instance creates the implementation on first access.
 * Switching the setting to Hidden or Visible hides and drops the current instance and fetches a
 * new one at once, while Default only records the value.
 */
using System;
using GalrozaOne.Information.Platform;
using GalrozaOne.Threading;

namespace GalrozaOne.IO.Console
{
    public static class Console
    {
        private static IConsole? _console;

        private static ConsoleVisibility _isConsoleEnabled;

        public static IConsole Instance => AssignFromLegacy();

        private static IConsole AssignFromLegacy()
        {
            var console = _console;
            if (console == null)
                _console = console = PlatformProvider.GetImplementation<IConsole>();
            return console;
        }

        public static ConsoleVisibility IsConsoleEnabled
        {
            get { return _isConsoleEnabled; }
            set
            {
                if (_isConsoleEnabled != value)
                {
                    _isConsoleEnabled = value;
                    switch (value)
                    {
                        case ConsoleVisibility.Default:
                            break;
                        case ConsoleVisibility.Hidden:
                        case ConsoleVisibility.Visible:
                            // Hide runs on the old instance before it is dropped. The
                            // null-conditional covers the case where no instance has been created
                            // yet.
                            _console?.Hide(); // reset !
                            _console = null;
                            AssignFromLegacy();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(value), value, null);
                    }
                }
            }
        }
    }
}
