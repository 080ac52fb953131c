/*
 * Carries an opaque native pointer as a HandleRef, with no members that read or free it.
 */
using System;
using System.Runtime.InteropServices;

namespace Pocketsphinx {

public class SWIGTYPE_p_p_p_mfcc_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_p_mfcc_t(IntPtr cPtr, bool futureUse) {
    // Passing this keeps the wrapper reachable during native calls that use the pointer.
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_p_mfcc_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_p_mfcc_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
