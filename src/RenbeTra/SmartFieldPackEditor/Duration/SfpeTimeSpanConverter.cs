using System;
using System.Globalization;
using System.ComponentModel;
using System.Collections;

namespace RenbeTra.SmartFieldPackEditor.Duration
{
    /// <summary>
    /// Represents a TimeSpan converter
    /// based on standards converting
    /// </summary>
    public class SfpeTimeSpanConverter : TimeSpanConverter
    {
        #region Constructors

        /// <summary>
        /// Instanciates a new TimeSpan converter
        /// </summary>
        public SfpeTimeSpanConverter()
        {
        }

        #endregion

        #region Methods (5) 

        // Public Methods (5) 

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,
            object value)
        {
            // Converting TimeSpans is managed by standards methods.
            // However, the conversion fails if the value to convert is an empty string
            if (value is string && (value as string).Length == 0)
            {
                // An empty string maps to null instead of reaching the base converter, so a
                // cleared field leaves the value unset rather than raising a format error.
                return null;
            }
            else
            {
                // Every other value, including non-empty strings, is parsed by the standard
                // TimeSpan converter under the given culture.
                return base.ConvertFrom(context, culture, value);
            }
        }

        /// <summary>
        /// Sub-fields are offered only when a context exists and either the instance is not a
        /// TimeSpanEditor or its Value is non-null.
        /// </summary>
        public override bool GetPropertiesSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            // The sub fields of TimeSpan do not appear if TimeSpan is null
            if (context != null)
            {
                return (!(context.Instance is TimeSpanEditor) || (context.Instance as TimeSpanEditor).Value != null);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Build the TimeSpan sub fields
        /// </summary>
        /// <param name="context">
        /// A formatter context
        /// </param>
        /// <param name="value">
        /// A TimeSpan value (not used)
        /// </param>
        /// <param name="attributes">
        /// Attributes that describe the returned items
        /// </param>
        /// <returns>
        /// A property description collection
        /// </returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context,
            object value, Attribute[] attributes)
        {
            // standards properties
            PropertyDescriptorCollection propsAll = TypeDescriptor.GetProperties(typeof(TimeSpan),
                attributes);

            // Creates a non read only collection from this collection.
            // (otherwise the 'Remove' call crashes)
            PropertyDescriptor[] props = new PropertyDescriptor[propsAll.Count];
            // The collection returned by TypeDescriptor is read-only, so its descriptors are
            // copied into an array and wrapped in a writable collection.
            propsAll.CopyTo(props, 0);
            // Passing false marks the new collection as writable, which the Remove calls below
            // depend on.
            propsAll = new PropertyDescriptorCollection(props, false);

            // Remove the read-only totals; the parts stay as the sub fields CreateInstance reads
            propsAll.Remove(propsAll["TotalDays"]);
            // The indexer returns null for a name that is not present.
            propsAll.Remove(propsAll["TotalHours"]);
            propsAll.Remove(propsAll["TotalMilliseconds"]);
            propsAll.Remove(propsAll["TotalMinutes"]);
            propsAll.Remove(propsAll["TotalSeconds"]);
            // Ticks is removed with the totals, so it never appears as a sub-field.
            propsAll.Remove(propsAll["Ticks"]);

            // Sort our new collection and return it back to our caller
            return propsAll.Sort(new string[] { "Days", "Hours", "Minutes",
                "Seconds", "Milliseconds" });
        }


        /// <summary>
        /// Determines if this object supports creation of a value using
        /// <see cref="CreateInstance" />, given the specified context.
        /// </summary>
        /// <param name="context">A formatter context</param>
        /// <returns>
        /// <b>true</b> if <see cref="CreateInstance" /> should be called to create a new
        /// value of this type; otherwise, <b>false</b>.
        /// </returns>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            // Always true
            return true;
        }

        /// <summary>
        /// Create a new TimeSpan instance based on entered values
        /// </summary>
        /// <param name="context">A formatter context</param>
        /// <param name="propertyValues">
        /// An <see cref="IDictionary" /> of new property values. This indexes the
        /// property names (as strings) to corresponding values.
        /// </param>
        /// <returns>
        /// An object of this type, or a derived type, representing the given
        /// collection of property values.
        /// </returns>
        /// <remarks>
        /// This method should not have side effects. In other words,
        /// applying the same set of property values should result in an
        /// equivalent object.
        /// </remarks>
        public override object CreateInstance(ITypeDescriptorContext context,
            IDictionary propertyValues)
        {
            // Creates a new TimeSpan instance
            int days;
            // The unboxing casts require each of the five entries to be a boxed int; a missing key
            // or any other type throws here.
            days = (int)propertyValues["Days"];

            int hours;
            hours = (int)propertyValues["Hours"];

            int minutes;
            minutes = (int)propertyValues["Minutes"];

            int seconds;
            seconds = (int)propertyValues["Seconds"];

            int milliseconds;
            milliseconds = (int)propertyValues["Milliseconds"];

            // Parts are not range-checked, so overflow rolls into the larger unit: 0 days, 25
            // hours gives 1.01:00:00.
            return new TimeSpan(days,
                hours,
                minutes,
                seconds,
                milliseconds);
        }

        #endregion
    }
}
