/*
 * An attribute holding one string id, which can be read and replaced after construction.
 */
using System;

[Id("8340")]
class ProductIdAttribute : Attribute
{
    string value;

    internal ProductIdAttribute(string id)
    {
        value = id;
    }

    internal string GetValue()
    {
        return value;
    }

    internal void SetValue(string newValue)
    {
        value = newValue;
    }
}
