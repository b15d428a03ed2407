using System.Runtime.InteropServices;

internal static unsafe class Native
{
    // A native string on a cleared AString, built as the host builds it.
    internal static AString* String(string text)
    {
        AString* native = (AString*)NativeMemory.AllocZeroed((nuint)sizeof(AString));
        Module1.AppendStringContent(native, text);
        return native;
    }
}
