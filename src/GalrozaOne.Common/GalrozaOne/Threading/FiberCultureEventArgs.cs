/*
 * Event arguments that carry two CultureInfo values through plain get/set properties, with no
 * checks or copying, so either value stays null until the code raising or handling the event
 * assigns it.
 */
using System;
using System.Globalization;

namespace GalrozaOne.Threading
{
    /// <summary>
    /// Fiber event arguments regarding culture values.
    /// </summary>
    public class FiberCultureEventArgs : EventArgs
    {
        private CultureInfo _currentCulture;
        private CultureInfo _currentUICulture;

        public CultureInfo CurrentCulture
        {
            get { return _currentCulture; }
            set { _currentCulture = value; }
        }

        public CultureInfo CurrentUICulture
        {
            get { return _currentUICulture; }
            set { _currentUICulture = value; }
        }
    }

}
