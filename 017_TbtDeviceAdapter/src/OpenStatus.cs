/*
 * Result of opening a device: either success or one of three failure kinds.
 */
namespace TbtDeviceAdapter {
public enum OpenStatus {
  Success,
  AccessDenied,
  DeviceNotFound,
  UnknownError
}
} // namespace TbtDeviceAdapter
