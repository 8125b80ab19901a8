/*
 * Method attribute carrying a string id; one per method, not inherited.
 */
using System;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
[Id("4280")]
internal sealed class MethodIdAttribute : ProductIdAttribute {
    internal MethodIdAttribute(string id) : base(id) {
    }
}
