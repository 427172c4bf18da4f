/*
 * Stores a named span between two DateTimes, exposed read-only through properties over internal
 * fields, plus a property bag created on first use.
 */
using System.Collections.Generic;
using System.Linq;
using System;
namespace Support
{
    /// <summary>
    /// Holds a named date range and its optional properties
    /// </summary>
    internal class DateRangeItem
    {
        public DateTime StartTime { get { return StartValue; } }
        public DateTime EndTime { get { return EndValue; } }
        public string Text { get { return TextValue; } }
        /// <summary>
        /// Creates the Hashtable on first read, so merely reading Properties makes a bag exist.
        /// </summary>
        public System.Collections.IDictionary Properties { get { if (PropertyBag == null)
        {
        PropertyBag = new System.Collections.Hashtable();
        }
        return PropertyBag; } }
        /// <summary>
        /// Checks the field directly so that asking whether there are properties never creates an
        /// empty bag.
        /// </summary>
        internal bool HasProperties { get { return (PropertyBag != null && PropertyBag.Count>0); } }

        internal DateRangeItem(string name, DateTime from, DateTime to)
        {
            TextValue = name;
            StartValue = from;
            EndValue = to;
        }
        internal DateTime StartValue, EndValue;
        internal string TextValue;
        internal System.Collections.Hashtable PropertyBag;
    }
}
