/*
 * Tests small holder and helper routines: a slot that owns a session token until it is destroyed,
 * a GUID assignment, in-place string appending and the raising of errors as exceptions.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Xunit;

public unsafe class HolderTests
{
    [Fact]
    public void SessionTokenSlotHoldsItsTokenUntilDestroyed()
    {
        SessionTokenHandle slot = default;
        ServiceModelSessionToken token = new ServiceModelSessionToken();
        // initCS prepares the slot and hands it to init, which stores the token there for dtToken
        // to return.
        Module1.init_ServiceModelSessionToken(Module1.initCS_ServiceModelSessionToken(&slot), token);
        Assert.Same(token, Module1.dtToken_ServiceModelSessionToken(&slot));
        Module1.destructCS_ServiceModelSessionToken(&slot);
        // Destroying the slot zeroes it, so it holds no token afterwards.
        Assert.Equal(0, slot.Slot);
    }

    [Fact]
    public void AssignWithCleanupCopiesTheRequestGuid()
    {
        RequestGUID target = default;
        RequestGUID value = new RequestGUID { Value = new GUIDvalue { Value = Guid.NewGuid() } };
        Module1.AssignWithCleanup(&target, &value);
        Assert.Equal(value.Value.Value, target.Value.Value);
    }

    [Fact]
    public void AppendStringContentJoinsTheParts()
    {
        AString* text = Native.String("server");
        // The string grows in place, and the pointer that comes back is the one passed in.
        Assert.True(text == Module1.AppendStringContent(text, "-01"));
        Assert.Equal("server-01", new string(Module1.GetAStringChars(text)));
    }

    [Fact]
    public void ErrorsAreRaisedAsTheirRootCause()
    {
        IOException root = new IOException("disk");
        AggregateException aggregate = new AggregateException(new InvalidOperationException("outer", root));
        // Wrappers are peeled down to the innermost exception, and that same object is the one
        // thrown.
        Assert.Same(root, Assert.Throws<IOException>(() => Module1.ThrowExceptionIfExists(aggregate)));
        // A null exception throws nothing.
        Module1.ThrowExceptionIfExists(null);

        // An HRESULT with its own managed exception type is thrown as that type, and another one
        // becomes a COMException that carries the same HResult.
        Assert.Throws<OutOfMemoryException>(() => Module1.ThrowOleErrorResult(unchecked((int)0x8007000E)));
        Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COMException>(() => Module1.ThrowOleErrorResult(unchecked((int)0x80004005))).HResult);
    }
}
