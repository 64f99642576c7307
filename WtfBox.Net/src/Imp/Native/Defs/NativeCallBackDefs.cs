/*
 * Delegate shapes for native callbacks, each taking a NativeCallBackData by reference, some with a
 * string message as well.
 */
namespace Wtf.Net.Imp.Native.Defs
{
    internal delegate void InvokeVoidParamCallBack(ref NativeCallBackData nativeCallBackData);

    internal delegate void InvokeVoidReturnCallBack(string message, ref NativeCallBackData nativeCallBackData);

    internal delegate void InvokeVoidReturnAndVoidParamCallBack(ref NativeCallBackData nativeCallBackData);

    internal delegate void InvokeCallBack(string message, ref NativeCallBackData nativeCallBackData);
}
