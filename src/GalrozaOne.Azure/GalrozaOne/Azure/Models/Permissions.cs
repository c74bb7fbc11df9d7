/*
 * Holds the Permission objects mapped from a response's "value" key; Value stays null until it is
 * assigned.
 */
using System.Collections.Generic;

namespace GalrozaOne.Azure.Models
{
    public class Permissions : MappedObject
    {
        private ICollection<Permission> _value;

        [MappedProperty("value")]
        public ICollection<Permission> Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
