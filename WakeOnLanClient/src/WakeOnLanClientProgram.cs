/*
 * Entry point that allows one running instance per session through a named semaphore, then starts
 * the WPF app with a MainWindow that receives the command-line arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Neon.Downloader;
using Newtonsoft.Json;
using IoTLib;
using System.Security.AccessControl;
using System.Security.Principal;

namespace WakeOnLanClient
{
    #region Program

    internal class WakeOnLanClientProgram
    {
        [STAThread]
        public static void Main(string[] args)
        {
            bool createdNew;
            // createdNew is false when the named semaphore already exists; the using block holds
            // it until Run returns, so the name stays taken while the UI runs.
            using (new Semaphore(0, 1, nameof(WakeOnLanClientProgram), out createdNew))
            {
                // Exit process if another instance is running
                if (!createdNew)
                {
                    return;
                }

                // Run UI
                var app = new App();
                app.InitializeComponent();
                app.Run(new MainWindow(args));
            }
        }
    }

    #endregion
}
