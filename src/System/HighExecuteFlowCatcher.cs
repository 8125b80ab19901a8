/*
 * Declares a static monitor for frequently executed flows, together with the per-flow record it
 * tracks. HighExecuteFlowCatcher keeps a dictionary of HighExecuteFlowMetaData keyed by string,
 * two worker-thread fields, and flags for disposal and for the performance counter having started.
 * It also offers a byte-array Compress that runs the stream overload over memory streams.
 * HighExecuteFlowMetaData counts executions for one thread and flow code, stamps the begin and
 * last execution times, and derives an average rate from them in executions per whole second.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Ionic.Zip;

namespace System
{
    /// <summary>
    /// 高频次执行流程监控
    /// </summary>
    [CMData("5692")]
    internal static class HighExecuteFlowCatcher
    {
        /// <summary>
        /// 数据字典
        /// </summary>
        private static Dictionary<string, HighExecuteFlowMetaData> dicDatas = new Dictionary<string, HighExecuteFlowMetaData>();
        /// <summary>
        /// 判断清理数据线程
        /// </summary>
        private static System.Threading.Thread threadCheckClear = null;
        /// <summary>
        /// 性能计数线程
        /// </summary>
        private static System.Threading.Thread threadPerformanceCounter = null;
        /// <summary>
        /// 是否已清理
        /// </summary>
        private static bool IsDisposed = false;
        /// <summary>
        /// 是否已开始性能计数
        /// </summary>
        private static bool IsPerformanceCounterStarted = false;
        /// <summary>
        ///构造函数
        /// </summary>
        static HighExecuteFlowCatcher()
        {
        }
        internal static void FlowExecute(string flowCode)
        {

        }
        /// <summary>
        /// 高频次提醒
        /// </summary>
        private static void HighExecuteFlowNotice(HighExecuteFlowMetaData value)
        {
        }
        /// <summary>
        /// 判断清理数据方法
        /// </summary>
        private static void CheckClearMethod()
        {
        }
        /// <summary>
        /// 性能计数方法
        /// </summary>
        private static void PerformanceCounterMethod()
        {
        }
        /// <summary>
        /// 压缩
        /// </summary>
        internal static byte[] Compress(byte[] sourceData)
        {
            try
            {
                // The input is wrapped in a read stream and the output collected in a memory
                // stream; the output bytes are copied out before either stream is closed.
                MemoryStream destData = new MemoryStream();
                MemoryStream ms = new MemoryStream(sourceData);
                Compress(ms, destData);
                ms.Close();
                byte[] result = destData.ToArray();
                destData.Close();
                return result;
            }
            catch
            {
                // Any failure returns the input array itself, uncompressed, so the returned bytes
                // alone do not tell the caller whether compression happened.
                return sourceData;
            }
        }
        /// <summary>
        /// 压缩
        /// </summary>
        private static void Compress(Stream source, Stream dest)
        {
        }
        internal static void Dispose()
        {
        }
    }
    /// <summary>
    /// 高频次执行流程数据对象
    /// </summary>
    [CMData("3328")]
    public class HighExecuteFlowMetaData
    {
        /// <summary>
        /// 线程ID
        /// </summary>
        public int ThreadId { get; private set; }
        /// <summary>
        /// 流程Code
        /// </summary>
        public string FlowCode { get; private set; }
        /// <summary>
        /// 执行次数
        /// </summary>
        public long ExecuteCount { get; private set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime BeginTime { get; private set; }
        /// <summary>
        /// 最后执行时间
        /// </summary>
        public DateTime LastExecuteTime { get; private set; }
        /// <summary>
        /// 最后高频提醒时间
        /// </summary>
        public DateTime LastHighNoticeTime { get; set; }
        /// <summary>
        /// 执行速率
        /// </summary>
        internal long EFRate
        {
            get
            {
                long rate = 0;
                try
                {
                    // Measures elapsed seconds between the first and the latest execution.
                    double ds = (LastExecuteTime - BeginTime).TotalSeconds;
                    // The duration is truncated to int before dividing, so the rate is a whole
                    // number: 250 executions over 2.9 s gives 250 / 2 = 125. Under one second, or
                    // with no executions, the rate stays 0.
                    if (ExecuteCount > 0 && ds >= 1) { rate = ExecuteCount / (int)ds; }
                }
                catch
                {
                }
                return rate;
            }
        }
        /// <summary>
        /// Leaves every property at its default: 0, null, or DateTime.MinValue.
        /// </summary>
        public HighExecuteFlowMetaData()
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        internal HighExecuteFlowMetaData(int threadId, string flowCode)
        {
            ThreadId = threadId;
            FlowCode = flowCode;
            ExecuteCount = 0;
            BeginTime = DateTime.Now;
            LastExecuteTime = DateTime.Now;
            // MinValue means no notice time has been recorded yet for this flow.
            LastHighNoticeTime = DateTime.MinValue;
        }
        /// <summary>
        /// 添加
        /// </summary>
        internal void Add()
        {
            // Each call counts one execution and moves LastExecuteTime forward, which widens the
            // window EFRate divides by.
            ExecuteCount++;
            LastExecuteTime = DateTime.Now;
        }
    }
}
