/*
 * Attributes that tag methods with a command and an authentication flag, and parameters with a
 * name; they only hold these values.
 */
using System;

namespace GalrozaOne.Core.External
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExternalInvokeAttribute : Attribute
    {
        string _command;
        /// <summary>
        /// Defaults to false unless set in the attribute usage.
        /// </summary>
        bool _withAuthentication;

        public string Command
        {
            get { return _command; }
            set { _command = value; }
        }

        public bool WithAuthentication
        {
            get { return _withAuthentication; }
            set { _withAuthentication = value; }
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ExternalInvokeParameter : Attribute
    {
        /// <summary>
        /// Stays null unless Name is given where the attribute is applied.
        /// </summary>
        string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
