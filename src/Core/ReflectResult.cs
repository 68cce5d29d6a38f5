/*
 * The outcome of one reflective read, write or call: success with the value read (null for a
 * write), or failure with a Chinese reason and, when one was thrown, the exception.
 */
using System;

namespace RepoManagerMod.Core
{
    /// <summary>反射操作结果：成功带值，失败带原因（及异常）。不抛异常。</summary>
    internal sealed class ReflectResult
    {
        public bool Success { get; private set; }
        public object Value { get; private set; }
        public string Reason { get; private set; } = "";
        public Exception Exception { get; private set; }

        public static ReflectResult Ok(object value)
        {
            return new ReflectResult { Success = true, Value = value };
        }

        public static ReflectResult Fail(string reason, Exception exception)
        {
            return new ReflectResult { Success = false, Reason = reason ?? "", Exception = exception };
        }
    }
}
