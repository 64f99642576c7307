/*
 * Helpers that throw an exception of a caller-chosen type with a message when a handle is zero or
 * an object is null.
 */
using System;
using System.Reflection;

namespace Wtf.Net.Imp.ErrorHandle
{
    internal static class ErrorHandleImp
    {
        internal static void ThrowIfInvalidHandle<TException>(IntPtr handle, string errorMessage)
            where TException : Exception
        {
            if (handle == IntPtr.Zero) Throw<TException>(errorMessage);
        }

        internal static void ThrowIfNull<TObject, TException>(TObject @object, string errorMessage)
            where TObject : class
            where TException : Exception
        {
            if (@object is null) Throw<TException>(errorMessage);
        }

        internal static void Throw<TException>(string errorMessage)
            where TException : Exception
        {
            // NonPublic in the binding flags also lets exception types with a non-public message
            // constructor be created. The type must have a constructor taking one string,
            // otherwise Activator throws instead of producing the requested exception.
            var ex = Activator.CreateInstance(typeof(TException),
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                new object[] { errorMessage }, null) as Exception;
            throw ex!;
        }

        internal static readonly string NullMessageStr = "null";
    }
}
