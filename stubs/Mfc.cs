// Stands in for MFC and the C++ standard library: the object, archive and lock types the module
// names, the two exception helpers, and tree and thread nodes that hold nothing to release.
using System;
using System.Runtime.InteropServices;

internal struct CObject { }
internal struct CArchive { }
internal struct CDumpContext { }
internal struct CSyncObject { }
internal unsafe struct CSingleLock { internal CSyncObject* SyncObject; internal bool Acquired; }

internal struct StdBaseGp { }
internal struct TreeNodeInfo { }
internal struct TreeNodeInfoRef { }
internal struct TreeNodeInfoRefIh { }
internal struct TreeNodeInfoRefFw { }
internal struct TreeNodeInfoRefIj { }
internal struct TreeNodeInfoRefEq { }
internal struct CrsNodeGn { }
internal struct CrsNodeGq { }
internal struct CrsNodeFv { }
internal struct CrsNodeEp { }
internal struct ThreadRecord { }

internal partial class Module1
{
    internal static unsafe void UnlockSingleLock(CSingleLock* singleLock)
    {
        singleLock->Acquired = false;
    }

    internal static void AfxThrowMemoryException()
    {
        throw new OutOfMemoryException();
    }

    internal static void AfxThrowOleException(int hr)
    {
        throw new COMException(null, hr);
    }

    internal static unsafe void DestroyStdBaseGp(StdBaseGp* node)
    {
    }

    internal static unsafe void ReleaseTreeNodeInfo(TreeNodeInfo* node)
    {
    }
}
