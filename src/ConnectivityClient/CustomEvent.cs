using System;
using System.Collections;

namespace STM
{
    /// <summary>
    /// Holds the reference path to an event and the type info of that event.
    /// </summary>
    class CustomEvent
    {
        public Object Event;
        public string Property;
        public Type ItemType;

        public CustomEvent(object a_Event, string a_Property, Type a_ItemType)
        {
            Event = a_Event;
            Property = a_Property;
            ItemType = a_ItemType;
        }
    }

    /// <summary>
    /// Holds the reference to relay connection source and all the path events that contain target to relay connecdtion source
    /// </summary>
    class RelayCustomEvent
    {
        /// <summary>
        /// Equals and GetHashCode use only Property, so Events and Users play no part in dictionary
        /// keys. A null Property throws in both.
        /// </summary>
        public string Property; // there is no need to compare events because same binding is only set ones at a time.

        /// <summary>
        /// The constructor leaves Events and Users null until a caller assigns them.
        /// </summary>
        public ArrayList Events;
        public ArrayList Users;

        public RelayCustomEvent(string a_Property)
        {
            this.Property = a_Property;
        }

        public override bool Equals(object o)
        {
            if (o == null)
                return false;

            RelayCustomEvent cp = o as RelayCustomEvent;

            if (cp == null)
                return false;

            return this.Property.Equals(cp.Property);
        }

        /// <summary>
        /// To make sure that custom event can be hashed directly as key to dictionary
        /// </summary>
        /// <returns>Hashcode of this CustomEvent</returns>
        public override int GetHashCode()
        {
            return this.Property.GetHashCode();
        }
    }
}
