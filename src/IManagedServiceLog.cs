/*
 * Declares the same logging calls as IManagedEventLog for ManagedServiceLog, plus SuspendLog and
 * RestoreLog, which switch every write and clear off and back on.
 */
using System.Diagnostics;

namespace AC_EventLog
{
  public interface IManagedServiceLog 
  {
    /// <summary>
    /// ManagedServiceLog raises this after a successful Error-type write, and after every
    /// successful GPIB write whatever its type.
    /// </summary>
    event System.EventHandler NewServiceLogEntryEvent;

    EventLog OrderManagedServiceLog(string Source);

    void WriteInfoToCajaNueva( string message);
    void WriteErrorToCajaNueva( string message);

    void WriteInfoToDebug(string message);
    void WriteErrorToDebug(string message);

    void WriteInfoFromSource(ManagedServiceLog.LogSources src, string message);
    void WriteErrorFromSource(ManagedServiceLog.LogSources src, string message );

    void WriteToCajaNuevaGPIB(byte[] message, short src, short type, short category);

    void CajaClearLog();

    void SuspendLog();
    void RestoreLog();
    
  }
}
