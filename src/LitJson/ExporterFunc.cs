/*
 * Callback that writes an untyped object through a JsonWriter.
 */
namespace LitJson
{
    internal delegate void ExporterFunc (object obj, JsonWriter writer);
}
