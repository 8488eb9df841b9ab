/*
 * Transfer methods numbered 0 to 3, stored in the low two bits of a control code.
 */
using System;

namespace TbtDeviceAdapter {
[Flags]
public enum IoctlMethod : ushort {
  Buffered = 0,
  Indirect,
  Outdirect,
  Neither
}
} // namespace TbtDeviceAdapter
