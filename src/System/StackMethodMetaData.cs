using System;

namespace System
{
    /// <summary>
    /// 调用堆栈中方法的标识数据
    /// </summary>
    internal class StackMethodMetaData
    {
        /// <summary>
        /// 类ID
        /// </summary>
        internal string ClassId { get; set; }

        /// <summary>
        /// 方法ID
        /// </summary>
        internal string MethodId { get; set; }

        /// <summary>
        /// 参数类型名称
        /// </summary>
        internal string[] ParameterTypes { get; set; }
    }
}
