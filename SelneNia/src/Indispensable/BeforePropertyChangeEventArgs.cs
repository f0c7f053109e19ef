/*
 * Carries the name, current value and proposed value of a property about to change, together with
 * a Cancel flag. The three values are fixed at construction. Cancel is the only writable member,
 * so handlers that receive the same instance can set it to ask that the change be cancelled.
 */
using System;

namespace Indispensable
{
    /// <summary>
    /// Encapsulates data for an event that occurs before a change to a property.
    /// </summary>
    public sealed class BeforePropertyChangeEventArgs : EventArgs
    {
        private readonly string propertyName;
        private readonly object value;
        private readonly object newValue;
        /// <summary>
        /// False until a handler sets it; a later handler can set it back, so the last write wins.
        /// </summary>
        private bool cancel;

        /// <summary>
        /// Initializes a new instance of the <see cref="BeforePropertyChangeEventArgs"/> class.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        /// <param name="value">The current value of the property.</param>
        /// <param name="newValue">The value to which the property is changing.</param>
        public BeforePropertyChangeEventArgs(string propertyName, object value, object newValue)
        {
            // No checks are made: the name and either value may be null.
            this.propertyName = propertyName;
            this.value = value;
            this.newValue = newValue;
        }

        /// <summary>
        /// Gets or sets a <see cref="System.Boolean"/> that, when true, indicates the change should be cancelled; otherwise, false.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if the change should be cancelled; otherwise, <see langword="false" />.
        /// </value>
        public bool Cancel
        {
            get { return this.cancel; }
            set { this.cancel = value; }
        }

        /// <summary>
        /// Gets the name of the property that changed.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName
        {
            get { return this.propertyName; }
        }

        /// <summary>
        /// Gets the current value of the property.
        /// </summary>
        /// <value>The current value.</value>
        public object Value
        {
            // The value before the change; NewValue holds the proposed one.
            get { return this.value; }
        }

        /// <summary>
        /// Gets the value to which the property is changing.
        /// </summary>
        /// <value>The value to which the property is changing.</value>
        public object NewValue
        {
            get { return this.newValue; }
        }
    }
}
