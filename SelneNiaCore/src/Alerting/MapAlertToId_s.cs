/*
 * Immutable value that pairs an AlertId with its alert type, value type, scope, display name and
 * default value. Every field is readonly and set only by the constructor.
 */
using System;
using SelneNiaCore.Chronos;
using SelneNiaCore.DAL;

namespace SelneNiaCore.Alerting
{
    public struct MapAlertToId_s
    {
        private readonly AlertId _id;
        private readonly AlertType _type;
        private readonly AlertScope _scope;
        private readonly AlertValueType _valueType;
        private readonly string _name;
        private readonly string _defaultValue;

        /// <summary>
        /// The parameter order puts valueType before scope, unlike the field declarations, so
        /// positional callers must follow this order.
        /// </summary>
        public MapAlertToId_s(AlertId id, 
                              AlertType type, 
                              AlertValueType valueType, 
                              AlertScope scope,
                              string name, 
                              string defaultValue)
        {
            _id = id;
            _type = type;
            _scope = scope;
            _valueType = valueType;
            _name = name;
            _defaultValue = defaultValue;
        }
        
        public string Name
        {
            get { return _name; }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
        }

        public AlertId ID
        {
            get
            {
                return _id;
            }
        }

        public AlertType Type
        {
            get { return _type; }
        }

        public AlertScope Scope
        {
            get { return _scope; }
        }
    }
}
