/*
 * Class attribute carrying a string id; one per class, not inherited.
 */
using System;

[Id("7338")]
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class IdAttribute : ProductIdAttribute {
    internal IdAttribute(string id) : base(id) {
    }
}
