/*
 * Provides start and end trace helpers that write one informational entry through the shared
 * Global.Logging instance. Each entry is tagged "Start" or "End" and carries optional data, a type
 * and the calling member name, which the compiler fills in. The static overloads take the type
 * explicitly. The protected instance overloads pass GetType(), so a derived class logs under its
 * runtime type. Nothing is written while Global.Logging is null or reports itself inactive.
 */
using System;
using System.Runtime.CompilerServices;

namespace Intel.DSA.CommonCore.Controllers
{
  public class LoggingBaseClass
  {
    public static void TraceMethodStart(Type type, string data = "", [CallerMemberName] string callingMemberName = "")
    {
      if (Global.Logging != null && Global.Logging.IsActive)
      {
        Global.Logging.TraceInformation("Start", data, type, callingMemberName);
      }
    }

    protected void TraceMethodStart(string data = "", [CallerMemberName] string callingMemberName = "")
    {
      TraceMethodStart(GetType(), data, callingMemberName);
    }

    public static void TraceMethodEnd(Type type, string data = "", [CallerMemberName] string callingMemberName = "")
    {
      if (Global.Logging != null && Global.Logging.IsActive)
      {
        Global.Logging.TraceInformation("End", data, type, callingMemberName);
      }
    }
    /// <summary>
    /// A null object becomes an empty string; any other object is logged through its ToString().
    /// </summary>
    public static void TraceMethodEnd(Type type, object data, [CallerMemberName] string callingMemberName = "")
    {
      TraceMethodEnd(type, data == null ? String.Empty : data.ToString(), callingMemberName);
    }

    protected void TraceMethodEnd(string data = "", [CallerMemberName] string callingMemberName = "")
    {
      TraceMethodEnd(GetType(), data, callingMemberName);
    }

    protected void TraceMethodEnd(object data, [CallerMemberName] string callingMemberName = "")
    {
      TraceMethodEnd(GetType(), data == null ? String.Empty : data.ToString(), callingMemberName);
    }
  }
}
