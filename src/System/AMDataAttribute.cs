/*
 * Method-level ID attribute that hands its string to ProductIdAttribute; TraceLogTests shows "17"
 * written as "0017".
 */
using System;

namespace System
{
    /// <summary>
    /// 方法标识特性，TraceLog 以其首个构造参数作为日志行中的方法ID
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
    internal sealed class AMDataAttribute : ProductIdAttribute
    {
        internal AMDataAttribute(string id) : base(id)
        {
        }
    }
}
