/*
 * Runs a native command through reflection and appends a callback that captures any error text the
 * native side reports. That text is turned into a DeviceCommandFailedException. Each call writes a
 * start line and an end line through a shared static log delegate. The generic form also converts
 * the returned value, reading a native string pointer into a managed string when the caller asks
 * for string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace XvtCommandsDotNetWrapper
{
    public static class CommandsExceptionWrapper
    {
        /// <summary>
        /// Shared by every caller and overwritten by each WifiCommands constructor; when null, the
        /// start and end log lines are skipped.
        /// </summary>
        public static WifiCommands.ApplicationLogDelegate ApplicationLogDelegate;
        public static T CallMethodWithExceptionMsgWrapper<T>(object callingObject, string methodName, List<Object> methodParams = null)
        {
            string exMsg = string.Empty;
            CommandExceptionMsgDelegate func = delegate (string msg)
            {
                exMsg = msg;
            };
            // GetMethod finds only public methods, so the target must be public and its name
            // unique, or the lookup fails. The error callback must be the target's last parameter,
            // because it is appended after the caller's arguments.
            var method = callingObject.GetType().GetMethod(methodName) ?? throw new InvalidOperationException();
            if (methodParams == null)
            {
                methodParams = new List<object>();
            }
            methodParams.Add(func);
            ApplicationLogDelegate?.Invoke(0, $" {COMMANDS_WRAPPER_LOG_HEADER} Running method {method.Name}");
            var returnedObject = method.Invoke(callingObject, methodParams.ToArray());
            ApplicationLogDelegate?.Invoke(0, $" {COMMANDS_WRAPPER_LOG_HEADER} Finished method {method.Name}");
            // The native error check runs before the null check, so a reported failure wins over a
            // null result. A void target always returns null here, so calling it through the
            // generic form throws.
            if (!string.IsNullOrEmpty(exMsg))
            {
                throw new DeviceCommandFailedException(exMsg);
            }
            if (returnedObject == null)
            {
                throw new NullReferenceException($"Method {method.Name} returned null object");
            }

            if (typeof(T) == typeof(string))
            {
                return (T)((object)ConvertPtrToString((IntPtr)returnedObject));
            }

            return (T)returnedObject;
        }
        public static void CallMethodWithExceptionMsgWrapper(object callingObject, string methodName, List<Object> methodParams = null)
        {
            string exMsg = string.Empty;
            CommandExceptionMsgDelegate func = delegate (string msg)
            {
                exMsg = msg;
            };
            var method = callingObject.GetType().GetMethod(methodName) ?? throw new InvalidOperationException();
            if (methodParams == null)
            {
                methodParams = new List<object>();
            }
            methodParams.Add(func);
            ApplicationLogDelegate?.Invoke(0, $" {COMMANDS_WRAPPER_LOG_HEADER} Running method {method.Name}");
            method.Invoke(callingObject, methodParams.ToArray());
            ApplicationLogDelegate?.Invoke(0, $" {COMMANDS_WRAPPER_LOG_HEADER} Finished method {method.Name}");
            if (!string.IsNullOrEmpty(exMsg))
            {
                throw new DeviceCommandFailedException(exMsg);
            }
        }
        private static string ConvertPtrToString(IntPtr ptr)
        {
            var sb = new System.Text.StringBuilder();
            int tempChar;
            int offset = 0;
            // Reads 4-byte UTF-32 units until a zero unit; for example, units 0x41, 0x42, 0 give
            // "AB".
            while ((tempChar = Marshal.ReadInt32(ptr, offset)) != 0)
            {
                sb.Append(char.ConvertFromUtf32(tempChar));
                offset += 4;
            }

            return sb.ToString();
        }

        private static string COMMANDS_WRAPPER_LOG_HEADER = " | COMMANDS WRAPPER | ";
    }
}
