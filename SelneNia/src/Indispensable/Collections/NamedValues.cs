/*
 * A bag of values looked up by name, shared between the steps of a wizard.
 */
using System;
using System.Collections.Generic;

namespace Indispensable.Collections
{
    public class NamedValues<T> : Dictionary<string, T>
    {
        public NamedValues() : base(StringComparer.Ordinal) { }
    }
}
