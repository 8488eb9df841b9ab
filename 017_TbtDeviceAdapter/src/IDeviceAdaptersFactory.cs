/*
 * Contract for listing the available device adapters and for building one from a path, driver name
 * and location.
 */
using System.Collections.Generic;

namespace TbtDeviceAdapter {
public interface IDeviceAdaptersFactory {
  List<IDeviceAdapter> GetDeviceAdapters();
  IDeviceAdapter CreateAdapter(string devicePath,
                               string driverName,
                               string deviceLocation);
}
} // namespace TbtDeviceAdapter
