/*
 * Holds a native pointer as an opaque handle that managed code passes back to native calls without
 * reading it.
 */
namespace CrankcaseAudio.Wrappers {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_CrankcaseAudio__VehiclePhysicsControlData {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_CrankcaseAudio__VehiclePhysicsControlData(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_CrankcaseAudio__VehiclePhysicsControlData() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_CrankcaseAudio__VehiclePhysicsControlData obj) {
    // A null wrapper yields a zero pointer rather than throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
