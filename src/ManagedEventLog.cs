using System;
using System.Text;
using System.Diagnostics;

namespace AC_EventLog
{
    /// <summary>
    /// Singleton whose first GetInstance call deletes and re-creates the "Vesuvius" event log and
    /// its six sources. Write failures are kept in ex and never thrown. Creating or deleting event
    /// sources needs administrative rights on Windows.
    /// </summary>
    public class ManagedEventLog : IManagedEventLog
    {
        //Static Var
        private const int m_iEventLogSize = 2048;
        private static EventLog Log = null;
        // Shared by every writer and CajaClearLog, so their calls are serialized.
        private static readonly object objThreadLock = new object();
        /// <summary>
        /// DeleteLog, ManagedEventLogInit and CreateManagedEventLog all use this name, so renaming
        /// it moves every one of them to the new log.
        /// </summary>
        private static string LogName = "Vesuvius";
        /// <summary>
        /// Set by ManagedEventLogInit, which the constructor always runs, so CreateManagedEventLog
        /// sees the resource path rather than an empty string.
        /// </summary>
        protected static string path = "";
        private static ManagedEventLog Instance = null;
        //Objects
        private string MachineName = ".";
        protected string Source = "";
        /// <summary>
        /// While true, every writer and CajaClearLog does nothing; entries written meanwhile are
        /// dropped, not queued.
        /// </summary>
        private bool cnblockflag;
        //Exception
        private Exception ex = null;

        #region Atributos Públicos

        /// <summary>
        /// Each value is an index into SourceStrings (VECTORSTAR = 1 -&gt; "VesuviusLog"), so the
        /// order here and in that array must stay aligned.
        /// </summary>
        public enum LogSources
        {
            SOURCE_DEBUG = 0,
            SOURCE_VECTORSTAR = 1,
            SOURCE_MIDDLETIER = 2,
            SOURCE_HAM = 3,
            SOURCE_GUIMAIN = 4,
            SOURCE_DISPLAY = 5
        }

        /// <summary>
        /// Values 1..8 match CategoryCount = 8 registered for every source; the writers use 6
        /// (GENERAL) and 7 (DEBUG).
        /// </summary>
        public enum LogCategories
        {
            CATEGORY_STARTUP = 1,
            CATEGORY_CE = 2,
            CATEGORY_DE = 3,
            CATEGORY_EE = 4,
            CATEGORY_QE = 5,
            CATEGORY_GENERAL = 6,
            CATEGORY_DEBUG = 7,
            CATEGORY_EXTRA = 8
        }

        #endregion

        /// <summary>
        /// Dando servicio a la clase ManagedEventLog.
        /// </summary>
        /// <returns></returns>
        public static ManagedEventLog GetInstance()
        {
            // Only the first call runs the constructor, which wipes and re-registers the log.
            // Later calls return the same object without touching the log.
            if (Instance == null)
            {
                Instance = new ManagedEventLog();
            }

            return Instance;
        }

        /// <summary>
        /// Para borrar nuestro Log.
        /// </summary>
        public static void DeleteLog()
        {
            // Does nothing when the log is absent, so the -d switch can be run repeatedly.
            if (EventLog.Exists(LogName))
            {
                EventLog.Delete(LogName);
            }
        }

        /// <summary>
        /// Strings que usaremos a modo de 'Origen'
        /// </summary>
        private static string[] SourceStrings 
          { get { return new string[] { "VesuviusDebug", "VesuviusLog", "VesuviusMiddleTier", "VesuviusHam", "VesuviusGUI", "VesuviusDC" }; } 
        }

        /// <summary>
        /// Rebuilds the array on every read; always 6.
        /// </summary>
        private static int SourceStringsCount
          { get { return SourceStrings.Length; } }

        /// <summary>
        /// Constructor de la clase. Creará y abrirá las anotaciones del evento log.
        /// </summary>
        private ManagedEventLog()
        {
            // Evitamos timeouts bloqueando la consola de debug
            cnblockflag = false;
            //Inicializamos el logs
            ManagedEventLogInit();
        }

        /// <summary>
        /// Función a modo de constructor con la única excepción de que deberá ser llamada manualmente
        /// </summary>
        public void ManagedEventLogInit()
        {
            // Taken from the working directory, not the executable's folder, so the tool must be
            // run from the folder holding ServiceLogMsgs.dll or the registered resource path
            // points elsewhere.
            path = System.IO.Directory.GetCurrentDirectory() + "\\ServiceLogMsgs.dll";
            #region Creamos las VesuviusLog
            string machineResource = path;
            string strLogName = LogName;
            string strValue;

            // Deleting the log first means every -a run starts with an empty log; existing entries
            // are lost.
            if (EventLog.Exists(strLogName))
            {
                EventLog.Delete(strLogName);
            }
            for (int i = 0; i < SourceStringsCount; i++)
            {
                strValue = SourceStrings[i];

                // Source names are unique per machine across all logs, so an existing name is
                // removed first. It can then be re-registered under this log with the current
                // resource path.
                if (EventLog.SourceExists(strValue))
                {
                    EventLog.DeleteEventSource(strValue);
                }

                if (!EventLog.SourceExists(strValue))
                {
                    // The first CreateEventSource for a missing log also creates the log itself.
                    EventSourceCreationData escd = new EventSourceCreationData(strValue, strLogName);

                    escd.MachineName = MachineName;
                    // One DLL serves as both the message and the category resource file.
                    escd.MessageResourceFile = machineResource;
                    // Aqui indicamos 8 para ponerle 8 categorias diferentes que luego
                    // podremos escoger para cada uno de los distintos eventos
                    // que podemos escribir.
                    escd.CategoryCount = 8;
                    escd.CategoryResourceFile = machineResource;

                    EventLog.CreateEventSource(escd);

                    // Guardamos todos los logs de los computadores locales
                    EventLog[] Logs = EventLog.GetEventLogs(MachineName);

                    // Geteamos el log concreto y le cambiamos el tamano y indicamos que 
                    // sustituya los eventos antiguos por los nuevos cuando el log esté lleno.
                    foreach (EventLog Log in Logs)
                    {
                        // Runs once per created source, so size and policy are applied six times.
                        // This Log is a local that hides the static field, which stays untouched.
                        if (Log.Log == LogName)
                        {
                            // 2048 KB = 32 x 64 KB; the size must be a multiple of 64 KB.
                            Log.MaximumKilobytes = m_iEventLogSize;
                            // The second argument only matters for OverwriteOlder; with
                            // OverwriteAsNeeded the oldest entries are replaced once 2048 KB is
                            // reached.
                            Log.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, m_iEventLogSize);
                        }
                        Log.Dispose();
                    }
                }
            }
            #endregion
            #region Creamos las VesuviusDebug
            // Fallback that opens the log with the debug source only if it is still absent after
            // the loop.
            if (!EventLog.Exists(strLogName))
            {
                strValue = SourceStrings[(int)LogSources.SOURCE_DEBUG];
                EventLog Log = new EventLog(strLogName, MachineName, strValue);
                Log.MaximumKilobytes = m_iEventLogSize;
                Log.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, m_iEventLogSize);
                Log.Dispose();
            }
            #endregion
        }

        /// <summary>
        /// Función que se llama desde ManagedEventlog para crear una instancia
        /// determinada del eventLog.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private EventLog CreateManagedEventLog(string src)
        {
            // Registers src under "Vesuvius" only when the name is unknown on this machine. An
            // existing registration, even under another log, is kept as is.
            if (!EventLog.SourceExists(src))
            {
                //esta parte create event source se podría ignorar
                EventSourceCreationData escd = new EventSourceCreationData(src, LogName);

                escd.MachineName = MachineName;
                escd.MessageResourceFile = path;
                escd.CategoryCount = 8;
                escd.CategoryResourceFile = path;

                EventLog.CreateEventSource(escd);

                Source = src;
            }

            // Overwrites the static Log shared by the whole process; CajaClearLog later clears
            // whichever log was opened last.
            Log = new EventLog(LogName, MachineName, src);
            // A retention of 0 is accepted here because OverwriteAsNeeded ignores it.
            Log.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);

            Log.MaximumKilobytes = m_iEventLogSize;

            if (Log != null)
            {
                Source = src;
            }

            return Log;
        }

        /// <summary>
        /// Función que se llama desde ManagedEventlog para crear una instancia
        /// determinada del eventLog.
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        public EventLog OrderManagedEventLog(string Source)
        {
            // The returned object is the same one held in the static Log field.
            Log = CreateManagedEventLog(Source);

            return Log;
        }

        /// <summary>
        /// Writes through the "VesuviusLog" source with event id 100 and category 6
        /// (CATEGORY_GENERAL).
        /// </summary>
        private void WriteToCajaNueva(string message, EventLogEntryType elet)
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        // Parámetros
                        // 1.- Id. Fuente
                        // 2.- Mensaje
                        // 3.- Tipo de mensaje
                        // 4.- Id del evento (uint)
                        // 5.- Categoria (debería ser lo que hemos indicado previamente en escd.CategoryCount = 8;)
                        EventLog.WriteEntry(SourceStrings[(int)LogSources.SOURCE_VECTORSTAR], message, elet, 100, (short)LogCategories.CATEGORY_GENERAL);
                    }
                    catch (Exception e)
                    {
                        // Only the last failure is kept; callers get no exception.
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// Rechecks cnblockflag before delegating; WriteToCajaNueva checks it again.
        /// </summary>
        public void WriteInfoToCajaNueva(string message)
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteToCajaNueva(message, EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }
        public void WriteErrorToCajaNueva(string message)
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteToCajaNueva(message, EventLogEntryType.Error);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// Writes through the "VesuviusDebug" source with event id 100 and category 7
        /// (CATEGORY_DEBUG).
        /// </summary>
        private void WriteToDebug(string message, EventLogEntryType elet)
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        // Parámetros
                        // 1.- Id. Fuente
                        // 2.- Mensaje
                        // 3.- Tipo de mensaje
                        // 4.- Id del evento (uint)
                        // 5.- Categoria (debería ser lo que hemos indicado previamente en escd.CategoryCount = 8;)
                        EventLog.WriteEntry(SourceStrings[(int)LogSources.SOURCE_DEBUG], message, elet, 100, (short)LogCategories.CATEGORY_DEBUG);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        public void WriteInfoToDebug(string message)
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteToDebug(message, EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }
        public void WriteErrorToDebug(string message)
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteToDebug(message, EventLogEntryType.Error);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// src must be 0..5. Any other value indexes past SourceStrings, and the exception ends up
        /// in ex.
        /// </summary>
        private void WriteMsgFromSource(LogSources src, string message, EventLogEntryType elet)
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        // Parámetros
                        // 1.- Id. Fuente
                        // 2.- Mensaje
                        // 3.- Tipo de mensaje
                        // 4.- Id del evento (uint)
                        // 5.- Categoria (debería ser lo que hemos indicado previamente en escd.CategoryCount = 8;)
                        EventLog.WriteEntry(SourceStrings[(int)src], message, elet, 100, (short)LogCategories.CATEGORY_GENERAL);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        public void WriteInfoFromSource(LogSources src, string message)
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteMsgFromSource(src, message, EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }
        public void WriteErrorFromSource(LogSources src, string message)
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteMsgFromSource(src, message, EventLogEntryType.Error);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// type is cast straight to EventLogEntryType, whose values are 1, 2, 4, 8 and 16; for
        /// example type 4 gives Information.
        /// </summary>
        public void WriteToCajaNuevaGPIB(byte[] message, short src, short type, short category)
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        EventLogEntryType auxtype;
                        string eventsource;
                        string eventmessage;

                        auxtype = (EventLogEntryType)type;
                        // src is taken as a raw index into SourceStrings, so it must be 0..5.
                        eventsource = SourceStrings[src];
                        // Bytes above 0x7F decode as '?'; a null array throws, and that exception
                        // is stored in ex.
                        eventmessage = Encoding.ASCII.GetString(message);

                        // Parámetros
                        // 1.- Id. Fuente
                        // 2.- Mensaje
                        // 3.- Tipo de mensaje
                        // 4.- Id del evento (uint)
                        // 5.- Categoria (debería ser lo que hemos indicado previamente en escd.CategoryCount = 8;)
                        EventLog.WriteEntry(eventsource, eventmessage, auxtype, 100, category);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the log opened by the last OrderManagedEventLog call. Before any such call Log is
        /// null and the exception is stored in ex.
        /// </summary>
        public void CajaClearLog()
        {
            if (!cnblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        Log.Clear();
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// Suspende el logging 
        /// </summary>
        public void SuspendLog()
        {
            // Takes effect for all later writes and clears until RestoreLog resets the flag.
            cnblockflag = true;
        }

        public void RestoreLog()
        {
            cnblockflag = false;
        }
    }
}
