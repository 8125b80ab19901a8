/*
 * Class-level counterpart of AMData; TraceLogTests reads the stored ID back through GetValue.
 */
using System;

namespace System
{
    /// <summary>
    /// 类标识特性，TraceLog 以其首个构造参数作为日志行中的类ID
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class CMDataAttribute : ProductIdAttribute
    {
        internal CMDataAttribute(string id) : base(id)
        {
        }
    }
}
