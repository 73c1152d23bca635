/*
 * Declares the logging calls ManagedEventLog implements: info and error writes to fixed or chosen
 * sources, a raw-byte write with caller-given source index, type and category, and clearing the
 * log last opened by OrderManagedEventLog.
 */
using System.Diagnostics;

namespace AC_EventLog
{
  public interface IManagedEventLog 
  {
    EventLog OrderManagedEventLog(string Source);

    void WriteInfoToCajaNueva( string message);
    void WriteErrorToCajaNueva( string message);

    void WriteInfoToDebug(string message);
    void WriteErrorToDebug(string message);

    void WriteInfoFromSource(ManagedEventLog.LogSources src, string message);
    void WriteErrorFromSource(ManagedEventLog.LogSources src, string message );

    void WriteToCajaNuevaGPIB(byte[] message, short src, short type, short category);

    void CajaClearLog();
  }
}
