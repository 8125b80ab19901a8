using System.Collections;
using System.Collections.Specialized;

public delegate void ItemHandler<T>(T value, JsonValue output);
internal delegate void ObjectHandler(object value, JsonValue output);
/// <summary>
/// One container type serves as a JSON array, an object or a single value, with list,
/// ordered-dictionary and typed access.
/// </summary>
public interface IJsonContainer : IList, ICollection, IEnumerable, IOrderedDictionary, IDictionary {
    bool IsArray();
    bool IsBoolean();
    bool IsDouble();
    bool IsInt();
    bool IsLong();
    bool IsString();
    JsonType GetJsonType();
    void SetBoolean(bool value);
    void SetDouble(double value);
    void SetInt(int value);
    void SetJsonType(JsonType type);
    void SetLong(long value);
    void SetString(string value);
    void SetJsonValue(JsonValue value);
}
internal delegate object Transform(object input);
public delegate TResult Projector<T, TResult>(T input);
public delegate IJsonContainer JsonContainerFactory();
