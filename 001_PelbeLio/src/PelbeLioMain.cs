/*
 * Starts the program by passing its command-line arguments to MainForm.Run.
 */
using System;

namespace PelbeLio
{
    public class PelbeLioMain
    {
        /// <summary>
        /// Puts the main thread in a COM single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main(String[] args)
        {
            IRPresentation.MainForm.Run(args);
        }
    }
}
