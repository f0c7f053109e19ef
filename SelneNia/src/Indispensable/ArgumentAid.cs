/*
 * Checks method arguments and throws the standard argument exceptions, with messages that name the
 * argument. Each method either returns without a result or throws. AssertNotNull and
 * AssertIsTypeOf throw ArgumentNullException for null. The parse checks turn parse failures into
 * ArgumentException, with the parse exception as the inner exception. The range checks throw
 * ArgumentOutOfRangeException carrying the offending value, and the float overload without a name
 * reports the argument as value.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Indispensable
{
    /// <summary>
    /// Provides methods for validating arguments passed to methods.
    /// </summary>
    public static class ArgumentAid
    {
        /// <summary>
        /// Assert that the value is not null.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="name">The name.</param>
        public static void AssertNotNull(object value, string name)
        {
            if (value == null)
            {
                // The name is both the ParamName and the start of the message, as in "count cannot
                // be null."
                throw new ArgumentNullException(name, string.Format("{0} cannot be null.", name));
            }
        }

        /// <summary>
        /// Assert that the value is not en empty string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="name">The name.</param>
        public static void AssertNotEmpty(string value, string name)
        {
            // Only the exact empty string fails; null and whitespace such as " " pass, so callers
            // pair this with AssertNotNull to reject null.
            if (value == string.Empty)
            {
                throw new ArgumentException(string.Format("{0} cannot be empty.", name));
            }
        }

        /// <summary>
        /// Assert that the value is numeric.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="name">The name.</param>
        public static void AssertIsNumeric(string value, string name)
        {
            try
            {
                // NumberStyles.Any with the current culture accepts signs, currency symbols, group
                // separators, parentheses and exponents; under en-US, "(1,234.5)" parses as
                // -1234.5. The parsed value is discarded, and only success matters.
                decimal.Parse(value, NumberStyles.Any);
            }
            catch (OverflowException e)
            {
                // Raised for values beyond the decimal range, such as "1e30", which exceeds
                // roughly 7.9e28.
                throw new ArgumentException(string.Format("{0} ({1}) is not a numeric value because it is either too small or too large.", name, value), name, e);
            }
            catch (ArgumentNullException e)
            {
                throw new ArgumentException(string.Format("{0} is not an integer value because it is null.", name), name, e);
            }
            catch (FormatException e)
            {
                throw new ArgumentException(string.Format("{0} ({1}) is not a numeric value because it is incorrectly formatted.", name, value), e);
            }
        }
        /// <summary>
        /// Assert that the value is an integer.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="name">The name.</param>
        public static void AssertIsInteger(string value, string name)
        {
            try
            {
                // Uses NumberStyles.Integer: surrounding whitespace and a leading sign pass, while
                // "12.5" or "1,000" throw FormatException and "2147483648" throws
                // OverflowException.
                int.Parse(value);
            }
            catch (OverflowException e)
            {
                throw new ArgumentException(string.Format("{0} ({1}) is not an integer value because it is either too small or too large.", name, value), name, e);
            }
            catch (ArgumentNullException e)
            {
                // A null value is reported as an ArgumentException with the null exception inside,
                // not as ArgumentNullException.
                throw new ArgumentException(string.Format("{0} is not an integer value because it is null.", name), name, e);
            }
            catch (FormatException e)
            {
                throw new ArgumentException(string.Format("{0} ({1}) is not an integer value because it is incorrectly formatted.", name, value), name, e);
            }
        }

        /// <summary>
        /// Assert the that the value is an instance of the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        /// <param name="name">The name.</param>
        public static void AssertIsTypeOf(Type type, object value, string name)
        {
            // Null is caught first so that it is reported as ArgumentNullException;
            // IsInstanceOfType would only return false for it.
            if (value == null)
            {
                throw new ArgumentNullException(name, string.Format("{0} is not an instance of {1} because it is null.", name, type.ToString()));
            }
            else if (!type.IsInstanceOfType(value))
            {
                // Reached when the value's type neither is, derives from nor implements type; a
                // FileStream passes for typeof(Stream).
                throw new ArgumentException(string.Format("{0} is not an instance of {1}.", name, type.ToString()));
            }
        }

        /// <summary>
        /// Assert that the value is within the specified range.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="name">The name.</param>
        public static void AssertNotOutOfRange(int value, int min, int max, string name)
        {
            // Both bounds are inclusive: with min 1 and max 10, 1 and 10 pass while 0 and 11
            // throw.
            if (value < min)
            {
                throw new ArgumentOutOfRangeException(name, value, string.Format("{0} ({1}) cannot be less than {2}.", name, value, min));
            }
            if (value > max)
            {
                throw new ArgumentOutOfRangeException(name, value, string.Format("{0} ({1}) cannot be greater than {2}.", name, value, max));
            }
        }

        /// <summary>
        /// Assert that the index is valid for the specified collection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="index">The index.</param>
        /// <param name="name">The name.</param>
        public static void AssertNotOutOfRange(ICollection collection, int index, string name)
        {
            if (collection == null)
            {
                // A null collection is reported under the name collection, not under name.
                throw new ArgumentNullException("collection");
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(name, index, string.Format("{0} ({1}) cannot be less than 0.", name, index));
            }
            else if (index >= collection.Count)
            {
                // Valid indexes run from 0 to Count - 1. For an empty collection every index
                // fails, and 0 gets the message cannot be greater than -1.
                throw new ArgumentOutOfRangeException(name, index, string.Format("{0} ({1}) cannot be greater than {2}.", name, index, collection.Count - 1));
            }
        }

        /// <summary>
        /// Assert that the value is within the specified range.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="name">The name.</param>
        public static void AssertNotOutOfRange(float value, float min, float max, string name)
        {
            // NaN is neither less than min nor greater than max, so it passes both checks.
            if (value < min)
            {
                throw new ArgumentOutOfRangeException(name, value, string.Format("{0} ({1}) cannot be less than {2}.", name, value, min));
            }
            if (value > max)
            {
                throw new ArgumentOutOfRangeException(name, value, string.Format("{0} ({1}) cannot be greater than {2}.", name, value, max));
            }
        }


        /// <summary>
        /// Assert that the value is within the specified range.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        public static void AssertNotOutOfRange(float value, float min, float max)
        {
            // Delegates with the argument name value.
            AssertNotOutOfRange(value, min, max, "value");
        }
    }
}
