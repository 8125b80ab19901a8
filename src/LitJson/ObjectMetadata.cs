/*
 * Holds reflection metadata for a type: its element type, whether it is a dictionary, and a map
 * from names to property metadata.
 */
using System;
using System.Collections.Generic;

namespace LitJson
{
    internal struct ObjectMetadata
    {
        private Type element_type;
        private bool is_dictionary;
        private IDictionary<string, PropertyMetadata> properties;

        public Type ElementType
        {
            get
            {
                // A null element type reads as JsonData, so a default struct reports JsonData
                // rather than null.
                if (element_type == null)
                    return typeof(JsonData);

                return element_type;
            }

            set { element_type = value; }
        }

        public bool IsDictionary
        {
            get { return is_dictionary; }
            set { is_dictionary = value; }
        }

        public IDictionary<string, PropertyMetadata> Properties
        {
            get { return properties; }
            set { properties = value; }
        }
    }
}
