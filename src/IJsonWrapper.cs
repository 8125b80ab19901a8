/*
 * Declares a JSON value node that can act as a list, an ordered dictionary or a scalar, with type
 * queries, setters and serialization. It also declares delegates that convert values and create
 * such nodes.
 */
using System.Collections;
using System.Collections.Specialized;

public interface IJsonWrapper : IList, ICollection, IEnumerable, IOrderedDictionary, IDictionary {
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
    void ToJson(JsonWriter writer);
}
internal delegate object ImporterFunc(object input);
public delegate TValue ImporterFunc<TJson, TValue>(TJson input);
public delegate IJsonWrapper WrapperFactory();
