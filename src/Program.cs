/*
 * Command-line tool that either deletes both application event logs or recreates them with their
 * sources, depending on the first recognized switch.
 */
using System;
using System.Runtime.InteropServices;

namespace AC_EventLog
{
    class Program
    {
        /// <summary>
        /// Dlls needed for getting the main window
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        static void Main(string[] args)
        {
            //Miramos el parametro con el que se ha llamado a este proceso
            //Los parametros a aceptar son
            //        -d : Borrar Logs
            //        -a : Escribir Logs
            char switches=' ';

            // Only the first exact "-d" or "-a" counts; the loop stops there, so "-a -d" adds
            // logs.
            foreach(string arg in args)
            {
                if (string.Compare(arg,"-d")==0)
                {
                    switches = 'd';
                    break;
                }
                else if (string.Compare(arg, "-a") == 0)
                {
                    switches = 'a';
                    break;
                }
            }

            switch (switches)
            {
                case 'd':
                    // Each DeleteLog removes its log only if it exists, so running -d twice does
                    // no harm.
                    AC_EventLog.ManagedEventLog.DeleteLog();
                    AC_EventLog.ManagedServiceLog.DeleteLog();
                    break;
                case 'a':
                    // The instances are discarded; building each singleton runs its Init, which
                    // deletes and recreates the log and every source.
                    AC_EventLog.ManagedEventLog.GetInstance();
                    AC_EventLog.ManagedServiceLog.GetInstance();
                    break;
                // Reached with no arguments or none matching, since switches keeps its blank start
                // value.
                default:
                    Console.WriteLine("Usage:");
                    Console.WriteLine("\tVesuviusEventLogCreator -a : Add Logs");
                    Console.WriteLine("\tVesuviusEventLogCreator -d : Delete Logs");
                    break;
            }
        }
    }
}
