/*
 * Typed callback that writes a T value through a JsonWriter.
 */
namespace LitJson
{
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}
