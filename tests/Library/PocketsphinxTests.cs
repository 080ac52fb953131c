// Job B1: the native pointer holders hand their pointer to native calls, and NULL for a missing holder.
using System;
using System.Runtime.InteropServices;
using Pocketsphinx;
using Xunit;

namespace Tests.Library
{
    public class PocketsphinxTests
    {
        [Fact] // B1
        public void PointerHolders_GiveTheirPointer_OrNullForNone()
        {
            var ptr = new IntPtr(0x1234);
            var holders = new object[] { new SWIGTYPE_p_void(ptr, false), new SWIGTYPE_p_p_char(ptr, false), new SWIGTYPE_p_p_p_mfcc_t(ptr, false) };
            // HandleRef keeps the holder as its wrapper, so the holder stays reachable for the
            // length of the native call.
            HandleRef[] refs = { SWIGTYPE_p_void.getCPtr((SWIGTYPE_p_void)holders[0]), SWIGTYPE_p_p_char.getCPtr((SWIGTYPE_p_p_char)holders[1]), SWIGTYPE_p_p_p_mfcc_t.getCPtr((SWIGTYPE_p_p_p_mfcc_t)holders[2]) };
            for (int i = 0; i < refs.Length; i++)
                Assert.Equal((ptr, holders[i]), (refs[i].Handle, refs[i].Wrapper));
            // A null holder maps to a HandleRef with a zero handle and no wrapper, so the native
            // side receives NULL.
            HandleRef[] none = { SWIGTYPE_p_void.getCPtr(null), SWIGTYPE_p_p_char.getCPtr(null), SWIGTYPE_p_p_p_mfcc_t.getCPtr(null) };
            Assert.All(none, r => Assert.Equal((IntPtr.Zero, null), (r.Handle, r.Wrapper)));
        }
    }
}
