/*
 * Holds an I/O control code both as one packed 32-bit value and as its device type, access mode,
 * function and method fields. The constructors either pack the given parts or unpack a raw code,
 * so m_code and the fields describe the same code.
 */
namespace TbtDeviceAdapter {
public class IoctlCode {
  public readonly uint m_code;
  public readonly ushort m_deviceType;
  public readonly ushort m_function;
  public readonly ushort m_method;
  public readonly ushort m_accessMode;

  public IoctlCode(ushort deviceType, ushort function,
                   IoctlMethod method, ushort accessMode) {
    m_code = MakeIoControlCode(deviceType,
                               function,
                               (ushort)method,
                               accessMode);
    m_deviceType = deviceType;
    m_function = function;
    m_method = (ushort)method;
    m_accessMode = accessMode;
  }

  public IoctlCode(ushort deviceType, ushort function,
                   ushort method, ushort accessMode) {
    m_code = MakeIoControlCode(deviceType,
                               function,
                               method,
                               accessMode);
    m_deviceType = deviceType;
    m_function = function;
    m_method = method;
    m_accessMode = accessMode;
  }

  /// <summary>
  /// Unpacks from the low bits up: method in bits 0-1, function in bits 2-13, access in bits 14-15
  /// and device type in bits 16-31. For example, 0x00222003 gives method 3, function 0x800, access
  /// 0 and type 0x22.
  /// </summary>
  public IoctlCode(uint ioControlCode) {
    m_code = ioControlCode;
    m_method = (ushort)(ioControlCode & 0x0003u);
    ioControlCode >>= 2;
    m_function = (ushort)(ioControlCode & 0x0FFFu);
    ioControlCode >>= 12;
    m_accessMode = (ushort)(ioControlCode & 0x0003u);
    ioControlCode >>= 2;
    m_deviceType = (ushort)(ioControlCode & 0xFFFFu);
  }

  // Same layout as the Windows CTL_CODE macro
  public static uint MakeIoControlCode(uint deviceType, uint function,
                                       uint method, uint accessMode) {
    // Parts are shifted but not masked, so each one must fit its bit width for unpacking to return
    // it unchanged.
    return ((deviceType << 16) |
            (accessMode << 14) |
            (function << 2) |
            method);
  }

  public static uint MakeIoControlCode(uint deviceType, uint function,
                                       IoctlMethod method, uint accessMode) {
    return MakeIoControlCode(deviceType, function, (ushort)method, accessMode);
  }
}
} // namespace TbtDeviceAdapter
