/*
 * Formats log rows and passes them to TraceLogWriteHelper.WriteLine, which queues them for a
 * background writer. Every Write, WriteLine and Fail overload uses GetStackMmData to look two
 * frames up the stack for the caller. It reads ids from the caller's class and method attributes
 * and builds a row: zero-padded class id, method id, a five-character level mark, then the message
 * with line breaks removed. Informational rows use the mark S0; Fail rows use G1 followed by up to
 * three exclamation marks for the error level. Each overload ignores a null or empty message, or a
 * null exception, and swallows its own exceptions.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Management;
using System.Diagnostics;
using System.Collections;
using System.Threading;
using System.Collections.Generic;
using Microsoft.VisualBasic;

namespace System
{
    /// <summary>
    /// 操作日志调用类
    /// </summary>
    [CMData("1790")]
    internal static class TraceLog
    {
        /// <summary>
        /// 写入操作日志
        /// </summary>
        /// <param name="message">日志信息</param>
        internal static void Write(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    // Frame 0 is GetStackMmData itself, frame 1 is this method, and frame 2 is the
                    // code that called it, whose ids go into the row.
                    StackMethodMetaData smmData = GetStackMmData(2);
                    // A class id "17" and method id "3" give "0017  0003 S0   text". Ids longer
                    // than four characters are not truncated.
                    TraceLogWriteHelper.WriteLine(string.Format("{0}  {1} {2}{3}", smmData.ClassId.PadLeft(4, '0'), smmData.MethodId.PadLeft(4, '0'), "S0".PadRight(5, ' '), message.Replace(Environment.NewLine, "")));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 写入操作日志
        /// </summary>
        /// <param name="message">日志信息</param>
        internal static void WriteLine(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    StackMethodMetaData smmData = GetStackMmData(2);
                    // Produces exactly the same row as Write.
                    TraceLogWriteHelper.WriteLine(string.Format("{0}  {1} {2}{3}", smmData.ClassId.PadLeft(4, '0'), smmData.MethodId.PadLeft(4, '0'), "S0".PadRight(5, ' '), message.Replace(Environment.NewLine, "")));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 写入操作日志(详细信息)
        /// </summary>
        /// <param name="message">日志信息</param>
        /// <param name="detailMessage">详细日志</param>
        internal static void WriteLine(string message, string detailMessage)
        {
            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    StackMethodMetaData smmData = GetStackMmData(2);
                    // The detail follows " -> " and, unlike the message, keeps its line breaks, so
                    // a multi-line detail spreads over several lines in the file; a null detail
                    // leaves nothing after the arrow.
                    TraceLogWriteHelper.WriteLine(string.Format("{0}  {1} {2}{3}{4}{5}", smmData.ClassId.PadLeft(4, '0'), smmData.MethodId.PadLeft(4, '0'), "S0".PadRight(5, ' '), message.Replace(Environment.NewLine, ""), " -> ", detailMessage));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 写入错误日志
        /// </summary>
        /// <param name="message">错误信息</param>
        /// <param name="elevel">错误级别-0正常,1,2,3最高错误</param>
        internal static void Fail(string message, int elevel = 0)
        {
            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    StackMethodMetaData smmData = GetStackMmData(2);
                    // The level mark is padded to five characters: level 2 gives "G1!! ", while
                    // level 3 gives "G1!!!" with no padding needed.
                    TraceLogWriteHelper.WriteLine(string.Format("{0}  {1} {2}{3}", smmData.ClassId.PadLeft(4, '0'), smmData.MethodId.PadLeft(4, '0'), GetErrorLevelMark(elevel).PadRight(5, ' '), message.Replace(Environment.NewLine, "")));                   
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 写入错误日志
        /// </summary>
        /// <param name="message">错误信息</param>
        /// <param name="detailMessage">详细错误</param>
        /// <param name="elevel">错误级别-0正常,1,2,3最高错误</param>
        internal static void Fail(string message, string detailMessage, int elevel = 0)
        {
            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    StackMethodMetaData smmData = GetStackMmData(2);
                    TraceLogWriteHelper.WriteLine(string.Format("{0}  {1} {2}{3}{4}{5}", smmData.ClassId.PadLeft(4, '0'), smmData.MethodId.PadLeft(4, '0'), GetErrorLevelMark(elevel).PadRight(5, ' '), message.Replace(Environment.NewLine, ""), " -> ", detailMessage));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 写入错误日志
        /// </summary>
        /// <param name="error">异常对象</param>
        /// <param name="elevel">错误级别-0正常,1,2,3最高错误</param>
        internal static void Fail(Exception error, int elevel = 0)
        {
            if (error != null)
            {
                try
                {
                    // An exception from an aborted thread is not logged as an error.
                    if (error is System.Threading.ThreadAbortException) { return; }
                    StackMethodMetaData smmData = GetStackMmData(2);
                    // The exception text is its message, prefixed with the short type name unless
                    // the type is plain Exception.
                    TraceLogWriteHelper.WriteLine(string.Format("{0}  {1} {2}{3}", smmData.ClassId.PadLeft(4, '0'), smmData.MethodId.PadLeft(4, '0'), GetErrorLevelMark(elevel).PadRight(5, ' '), GetExceptionDesc(error).Replace(Environment.NewLine, "")));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 写入错误日志
        /// </summary>
        /// <param name="error">异常数据</param>
        /// <param name="detailMessage">详细错误</param>
        /// <param name="elevel">错误级别-0正常,1,2,3最高错误</param>
        internal static void Fail(Exception error, string detailMessage, int elevel = 0)
        {
            if (error != null)
            {
                try
                {
                    if (error is System.Threading.ThreadAbortException) { return; }
                    StackMethodMetaData smmData = GetStackMmData(2);
                    TraceLogWriteHelper.WriteLine(string.Format("{0}  {1} {2}{3}{4}{5}", smmData.ClassId.PadLeft(4, '0'), smmData.MethodId.PadLeft(4, '0'), GetErrorLevelMark(elevel).PadRight(5, ' '), GetExceptionDesc(error).Replace(Environment.NewLine, ""), " -> ", detailMessage));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 日志写入文件
        /// </summary>
        internal static void Flush()
        {
            // Drains the queue synchronously on the calling thread. It shares the background
            // writer's lock, so the two never write at the same time.
            TraceLogWriteHelper.QueueLogsWrite();
        }
        /// <summary>
        /// Returns an empty StackMethodMetaData on any failure.
        /// </summary>
        private static StackMethodMetaData GetStackMmData(int frameIndex = 1)
        {
            StackMethodMetaData tempMmData = new StackMethodMetaData();
            try
            {
                StackTrace tempStackTrace = new StackTrace();
                // GetFrame returns null when the index exceeds the stack depth; the GetMethod call
                // then throws and the catch returns the empty result.
                StackFrame tempStackFrame = tempStackTrace.GetFrame(frameIndex);
                System.Reflection.MethodBase tempMb = tempStackFrame.GetMethod();
                if (tempMb != null)
                {
                    Type tempType = tempMb.ReflectedType;
                    IList<System.Reflection.CustomAttributeData> attributes = tempType.GetCustomAttributesData();
                    // Every class attribute with at least one constructor argument overwrites
                    // ClassId, so when several qualify, the last one listed wins. The value is the
                    // text of its first argument.
                    foreach (System.Reflection.CustomAttributeData attr in attributes)
                    {
                        if (attr.ConstructorArguments != null && attr.ConstructorArguments.Count > 0)
                        {
                            tempMmData.ClassId = attr.ConstructorArguments[0].Value.ToString();
                        }
                    }
                    IList<System.Reflection.CustomAttributeData> attributes0 = tempMb.GetCustomAttributesData();
                    // Same rule for the method's attributes, filling MethodId.
                    foreach (System.Reflection.CustomAttributeData attr in attributes0)
                    {
                        if (attr.ConstructorArguments != null && attr.ConstructorArguments.Count > 0)
                        {
                            tempMmData.MethodId = attr.ConstructorArguments[0].Value.ToString();
                        }
                    }
                    // Records the short type names of the caller's parameters, such as String or
                    // Int32; a method with no parameters leaves ParameterTypes unset.
                    ParameterInfo[] tempPis = tempMb.GetParameters();
                    if (tempPis != null && tempPis.Length > 0)
                    {
                        tempMmData.ParameterTypes = new string[tempPis.Length];
                        for (int zIndex = 0; zIndex < tempPis.Length; zIndex++)
                        {
                            tempMmData.ParameterTypes[zIndex] = tempPis[zIndex].ParameterType.Name;
                        }
                    }
                }
            }
            catch
            {
            }
            return tempMmData;
        }
        private static string GetExceptionDesc(Exception exData)
        {
            string exDesc = exData.Message;
            try
            {
                // Keeps the last dot-separated part of the full type name: for
                // System.IO.IOException the description becomes "[IOException]" followed by the
                // message.
                string[] exTypeArray = exData.GetType().ToString().Split(".".ToCharArray());
                if (exTypeArray != null && exTypeArray.Length > 0)
                {
                    string exType = exTypeArray[exTypeArray.Length - 1];
                    if (exType != "Exception")
                    {
                        exDesc = (string.Format("[{0}]{1}", exType, exData.Message));
                    }
                }
            }
            catch
            {
            }
            return exDesc;
        }
        private static string GetErrorLevelMark(int elevel = 0)
        {
            // Level 0 or below gives G1, 1 gives G1!, 2 gives G1!!, and 3 or more gives G1!!!.
            string elevelMark = "G1";
            if (elevel >= 3) { elevelMark += "!!!"; }
            else if (elevel >= 2) { elevelMark += "!!"; }
            else if (elevel >= 1) { elevelMark += "!"; }
            return elevelMark;
        }
    }
}
