// Stands in for the host application's native side: its string, GUID, id and key types, and the
// records whose release functions hold nothing to release here.
using System;
using System.Runtime.InteropServices;

// A NUL-terminated UTF-16 string; a null pointer is the empty string.
internal unsafe struct AString { internal char* Chars; }
// A view of an AString's memory for appending.
internal unsafe struct AStringBuilder { internal char* Chars; }

internal struct GUIDvalue { internal Guid Value; }
internal struct EpisodeGUID { internal GUIDvalue Value; }
internal struct PartitionGUID { internal GUIDvalue Value; }
internal struct RequestGUID { internal GUIDvalue Value; }
internal struct InvariantElementId { internal EpisodeGUID Episode; internal long Id; }
internal struct UserID { internal short Value; }
internal struct DataKeyType { internal int Value; }
internal struct DataKey { internal DataKeyType Type; }
internal struct DataIdentifier { internal long Value; }
internal unsafe struct RevitServerNodeList { internal AString* Items; internal int Count; }

internal static class DataStorageType
{
    internal enum Enum { Server }
}

internal struct DataStorageInterface { }
internal struct VersionNumber { }
internal struct VersionInterval { }
internal struct AProgressCtrl { }
internal struct DataLockResult { }
internal struct Username { }
internal struct ModelSessionToken { }
internal struct NonelementVersionHelper { }
internal struct DllBasedSingleton { }
internal struct Singleton { }
internal struct PermissionsUpdates { }
internal struct CheckoutAndRelinquishWorksetsPermissionsUpdates { }
internal struct GrantDenyRequestsPermissionsUpdates { }
internal struct CheckoutElementPermissionUpdates { }

internal partial class Module1
{
    internal static unsafe char* GetAStringChars(AString* text)
    {
        return text->Chars;
    }

    internal static unsafe void AppendToBuilder(AStringBuilder* builder, string text)
    {
        int length = builder->Chars == null ? 0 : MemoryMarshal.CreateReadOnlySpanFromNullTerminated(builder->Chars).Length;
        char* chars = (char*)NativeMemory.Realloc(builder->Chars, (nuint)((length + text.Length + 1) * sizeof(char)));
        text.AsSpan().CopyTo(new Span<char>(chars + length, text.Length));
        chars[length + text.Length] = '\0';
        builder->Chars = chars;
    }

    internal static unsafe EpisodeGUID* GetInvariantElementGuid(InvariantElementId* id)
    {
        return &id->Episode;
    }

    internal static unsafe long GetInvariantElementIdValue(InvariantElementId* id)
    {
        return id->Id;
    }

    internal static unsafe GUIDvalue* GetEpisodeGuidValue(EpisodeGUID* guid)
    {
        return &guid->Value;
    }

    internal static unsafe GUIDvalue* GetPartitionGuidValue(PartitionGUID* guid)
    {
        return &guid->Value;
    }

    internal static unsafe GUIDvalue* GetRequestGuidValue(RequestGUID* guid)
    {
        return &guid->Value;
    }

    internal static unsafe void AssignRequestGuid(RequestGUID* target, RequestGUID* value)
    {
        *target = *value;
    }

    internal static unsafe void SetUserIdValue(UserID* id, short value)
    {
        id->Value = value;
    }

    internal static unsafe void ReleaseDataIdentifier(DataIdentifier* id)
    {
    }

    internal static unsafe void ReleaseUsername(Username* name)
    {
    }

    internal static unsafe void ReleaseModelSessionToken(ModelSessionToken* token)
    {
    }

    internal static unsafe void ReleaseNonelementVersionHelper(NonelementVersionHelper* helper)
    {
    }

    internal static unsafe void ReleaseSingleton(Singleton* singleton)
    {
    }

    internal static unsafe void ReleasePermissionsUpdates(PermissionsUpdates* updates)
    {
    }

    internal static unsafe void ReleaseCheckoutPermissionsUpdates(CheckoutAndRelinquishWorksetsPermissionsUpdates* updates)
    {
    }

    internal static unsafe void ReleaseGrantDenyPermissionsUpdates(GrantDenyRequestsPermissionsUpdates* updates)
    {
    }

    internal static unsafe void ReleaseCheckoutElementPermissionUpdates(CheckoutElementPermissionUpdates* updates)
    {
    }
}
