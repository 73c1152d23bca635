using System;
using System.Diagnostics;

namespace AC_EventLog
{
    /// <summary>
    /// Counterpart of ManagedEventLog for the "NIVNA" log and its "NI..." sources. It also raises
    /// NewServiceLogEntryEvent after qualifying writes. First GetInstance wipes and re-creates the
    /// log; needs administrative rights.
    /// </summary>
    public class ManagedServiceLog : IManagedServiceLog
    {
        //Static Var
        private const int m_iEventLogSize = 2048;
        private static EventLog Log = null;
        // Shared by every writer and CajaClearLog, so their calls are serialized.
        private static readonly object objThreadLock = new object();
        /// <summary>
        /// Shared by DeleteLog, ManagedServiceLogInit and CreateManagedServiceLog.
        /// </summary>
        private static string LogName = "NIVNA";
        /// <summary>
        /// Set by ManagedServiceLogInit, which the constructor always runs before any instance
        /// method can read it.
        /// </summary>
        protected static string path = "";
        private static ManagedServiceLog Instance = null;
        //Objects
        private string MachineName = ".";
        protected string Source = "";
        /// <summary>
        /// While true, all writers and CajaClearLog return at once; nothing is queued and no event
        /// is raised.
        /// </summary>
        private bool vsblockflag;
        //Event handling
        public event EventHandler NewServiceLogEntryEvent;
        //Exception
        private System.Exception  ex = null;

        #region Atributos Públicos

        /// <summary>
        /// Each value indexes SourceStrings (VECTORSTAR = 1 -&gt; "NIVNALog"); keep both orders
        /// aligned.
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
        /// 1..8 match CategoryCount = 8; writers use 6 (GENERAL) and 7 (DEBUG).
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
            CATEGORY_EXTRA  = 8
        }

        #endregion

        /// <summary>
        /// Dando servicio a la clase ManagedServiceLog.
        /// </summary>
        /// <returns></returns>
        public static ManagedServiceLog GetInstance()
        {
            // First call runs the constructor, which deletes and recreates NIVNA; later calls
            // return the same instance.
            if (Instance == null)
            {
                Instance = new ManagedServiceLog();
            }

            return Instance;
        }

        /// <summary>
        /// Para borrar nuestro Log.
        /// </summary>
        public static void DeleteLog()
        {
            // No-op when NIVNA is missing, so -d can be repeated.
            if (EventLog.Exists(LogName))
            {
                EventLog.Delete(LogName);
            }
        }

        /// <summary>
        /// Strings que usaremos a modo de 'Origen'
        /// </summary>
        private static string[] SourceStrings 
          { get { return new string[] { "NIDebug", "NIVNALog","NIVNAController","NIHam", "NIGUI", "NIDC" }; } 
        }

        /// <summary>
        /// New array on every read; always 6.
        /// </summary>
        private static int SourceStringsCount
          { get { return SourceStrings.Length; } }

        /// <summary>
        /// Constructor de la clase. Creará y abrirá las anotaciones del evento log.
        /// </summary>
        private ManagedServiceLog()
        {
            //Inicialmente activamos los logs
			vsblockflag = false;
            //Inicializamos el logs
            ManagedServiceLogInit();
        }

        /// <summary>
        /// Función a modo de constructor con la única excepción de que deberá ser llamada manualmente
        /// </summary>
        public void ManagedServiceLogInit()
        {
            // Resolved against the working directory, so the tool must be started from the folder
            // holding ServiceLogMsgs.dll.
            path = System.IO.Directory.GetCurrentDirectory()+"\\ServiceLogMsgs.dll";
            #region Creamos las VesuviusLog
            string machineResource = path;
            string strLogName = LogName;
            string strValue;

            // Dropping the log first gives each -a run an empty NIVNA log; old entries are lost.
            if (EventLog.Exists(strLogName))
            {
                EventLog.Delete(strLogName);
            }
            for (int i = 0; i < SourceStringsCount; i++)
            {
                strValue = SourceStrings[i];

                // A source name can belong to only one log on a machine. Removing it first lets it
                // be re-registered under NIVNA with the current resource path.
                if (EventLog.SourceExists(strValue))
                {
                    EventLog.DeleteEventSource(strValue);
                }

                if (!EventLog.SourceExists(strValue))
                {
                    // The first source created for a missing log also creates NIVNA itself.
                    EventSourceCreationData escd = new EventSourceCreationData(strValue, strLogName);

                    escd.MachineName = MachineName;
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
                    foreach(EventLog Log in Logs)
                    {
                        // Applied once per created source, six times in all. This Log is a local
                        // hiding the static field.
                        if (Log.Log == LogName)
                        {
                            // 2048 KB is 32 x 64 KB; sizes must be multiples of 64 KB.
                            Log.MaximumKilobytes = m_iEventLogSize;
                            // The day count is used only by OverwriteOlder; here the oldest
                            // entries are overwritten once the log is full.
                            Log.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, m_iEventLogSize);
                        }
                        Log.Dispose();
                    }
                }
            }
            #endregion
            #region Creamos las VesuviusDebug
            // Opens NIVNA with the debug source only if the loop left it absent.
            if (!EventLog.Exists(strLogName))
            {
                strValue = SourceStrings[(int)LogSources.SOURCE_DEBUG];
                EventLog Log = new EventLog(strLogName,MachineName,strValue);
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
        private EventLog CreateManagedServiceLog(string src)
        {
            // Creates the source under NIVNA only when the name is unknown on the machine; an
            // existing registration elsewhere is left as is.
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

            // Replaces the static Log shared process-wide; CajaClearLog acts on the latest one.
            Log = new EventLog(LogName, MachineName, src);
            // 0 days is accepted since OverwriteAsNeeded ignores retention.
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
        public EventLog OrderManagedServiceLog(string Source)
        {
            // Returns the object now held in the static Log field.
            Log = CreateManagedServiceLog(Source);

            return Log;
        }

        /// <summary>
        /// Writes with source "NIVNALog", event id 100, category 6 (CATEGORY_GENERAL).
        /// </summary>
        private void WriteToCajaNueva(string message, EventLogEntryType elet)
        {
            if (!vsblockflag)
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
                        EventLog.WriteEntry(SourceStrings[(int)LogSources.SOURCE_VECTORSTAR],message,elet,100,(short)LogCategories.CATEGORY_GENERAL);
                        // Subscribers hear only of Error entries, and only after WriteEntry
                        // succeeded. A handler that throws has its exception stored in ex.
                        if (NewServiceLogEntryEvent != null && elet==EventLogEntryType.Error)
                        {
                            NewServiceLogEntryEvent(this, EventArgs.Empty);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Keeps only the most recent failure; nothing is rethrown.
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// Checks vsblockflag here and again inside WriteToCajaNueva.
        /// </summary>
        public void WriteInfoToCajaNueva(string message)
        {
            if (!vsblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteToCajaNueva(message, EventLogEntryType.Information);
                    }
                    catch (System.Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }
        public void WriteErrorToCajaNueva(string message)
        {
            if (!vsblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteToCajaNueva(message, EventLogEntryType.Error);
                    }
                    catch (System.Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// Writes with source "NIDebug", event id 100, category 7 (CATEGORY_DEBUG).
        /// </summary>
        private void WriteToDebug(string message, EventLogEntryType elet)
        {
            if (!vsblockflag)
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
                        EventLog.WriteEntry(SourceStrings[(int)LogSources.SOURCE_DEBUG],message,elet,100,(short)LogCategories.CATEGORY_DEBUG);
                        // Same rule as WriteToCajaNueva: the event is raised for Error entries
                        // only, after a successful write.
                        if (NewServiceLogEntryEvent != null && elet == EventLogEntryType.Error)
                        {
                            NewServiceLogEntryEvent(this, EventArgs.Empty);
                        }
                    }
                    catch (System.Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        public void WriteInfoToDebug(string message)
        {
            if (!vsblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteToDebug(message, EventLogEntryType.Information);
                    }
                    catch (System.Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }
        public void WriteErrorToDebug(string message)
        {
            if (!vsblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteToDebug(message, EventLogEntryType.Error);
                    }
                    catch (System.Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// src outside 0..5 makes the SourceStrings lookup throw, and the exception goes to ex.
        /// </summary>
        private void WriteMsgFromSource(LogSources src, string message, EventLogEntryType elet)
        {
            if (!vsblockflag)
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
                        // Raised only for Error entries.
                        if (NewServiceLogEntryEvent != null && elet == EventLogEntryType.Error)
                        {
                            NewServiceLogEntryEvent(this, EventArgs.Empty);
                        }
                    }
                    catch (System.Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }
       
        public void WriteInfoFromSource(LogSources src, string message)
        {
            if (!vsblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteMsgFromSource(src, message, EventLogEntryType.Information);
                    }
                    catch (System.Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }
        public void WriteErrorFromSource(LogSources src,string message)
        {
            if (!vsblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        WriteMsgFromSource(src, message, EventLogEntryType.Error);
                    }
                    catch (System.Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// type is cast unchecked to EventLogEntryType (valid 1, 2, 4, 8, 16; for example 2 gives
        /// Warning); category is passed through, meaningful in 1..8.
        /// </summary>
        public void WriteToCajaNuevaGPIB(byte[] message, short src, short type, short category)
        {
            if (!vsblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        EventLogEntryType auxtype;
                        string eventsource;
                        string eventmessage;
    
                        auxtype = (EventLogEntryType)type;
                        // src is a raw index and must be 0..5.
                        eventsource = SourceStrings[src];
                        // Non-ASCII bytes decode as '?'; a null array throws and is stored in ex.
                        eventmessage = System.Text.Encoding.ASCII.GetString(message);
    
                        // Parámetros
                        // 1.- Id. Fuente
                        // 2.- Mensaje
                        // 3.- Tipo de mensaje
                        // 4.- Id del evento (uint)
                        // 5.- Categoria (debería ser lo que hemos indicado previamente en escd.CategoryCount = 8;)
                        EventLog.WriteEntry(eventsource, eventmessage, auxtype, 100, category);
                        // Unlike the other writers, this raises the event for every entry type.
                        if (NewServiceLogEntryEvent != null)
                        {
                            NewServiceLogEntryEvent(this, EventArgs.Empty);
                        }
                    }
                    catch (System.Exception e)
                    {
                        ex = e;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the log from the last OrderManagedServiceLog call; with none made, Log is null
        /// and the exception lands in ex.
        /// </summary>
        public void CajaClearLog()
        {
            if (!vsblockflag)
            {
                lock (objThreadLock)  // Bloqueamos el thread para un mismo acceso no serializado
                {
                    try
                    {
                        Log.Clear();
                    }
                    catch(System.Exception e)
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
            // Stays in force until RestoreLog; writes in between are lost.
            vsblockflag = true;
        }

        public void RestoreLog()
        {
            vsblockflag = false;
        }
    }
}
