/*
 * Abstract base for a device handle. Subclasses implement opening, closing, naming, reference
 * counting and raw I/O control calls, while the base class owns the added and removed events. The
 * public event accessors forward to private backing events, so only this class and its subclasses,
 * through the protected On methods, can raise them.
 */
using System;

namespace TbtDeviceAdapter {
public abstract class IDeviceAdapter : IDisposable {
  #region Public constants
  public const int NotEnoughSpaceInOutBufferError = 122;
  #endregion

  public abstract void Dispose();
  public abstract OpenStatus Open();
  public abstract bool Close();
  public abstract string GetDevicePath();
  public abstract string GetDeviceName();
  public abstract string GetDeviceLocation();
  public abstract string GetFullName();
  /// <summary>
  /// The buffers are unmanaged pointers passed with their sizes in bytes, and the control code is
  /// given as a parsed IoctlCode.
  /// </summary>
  public abstract bool IoControl(IoctlCode dwIoControlCode,
                                 IntPtr lpInBuffer,
                                 uint nInBufferSize,
                                 IntPtr lpOutBuffer,
                                 uint nOutBufferSize);
  public abstract int GetRefCount();
  public abstract int GetLastError();

  public event EventHandler DeviceRemoved {
    add => DeviceRemovedHandler += value;
    remove => DeviceRemovedHandler -= value;
  }

  public event EventHandler DeviceAdded {
    add => DeviceAddedHandler += value;
    remove => DeviceAddedHandler -= value;
  }

  /// <summary>
  /// Because of the null-conditional call, raising the event with no subscribers does nothing; the
  /// sender is this adapter and the arguments carry no data.
  /// </summary>
  protected void OnDeviceRemoved() {
    DeviceRemovedHandler?.Invoke(this, new EventArgs());
  }

  protected void OnDeviceAdded() {
    DeviceAddedHandler?.Invoke(this, new EventArgs());
  }

  private event EventHandler DeviceAddedHandler;
  private event EventHandler DeviceRemovedHandler;
}
} // namespace TbtDeviceAdapter
