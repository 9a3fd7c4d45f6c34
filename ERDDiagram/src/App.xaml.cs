/*
 * Wires the application's lifetime events, shows MainPage as the root visual and exposes it to
 * browser script, and turns unhandled exceptions into an error dialog instead of ending the
 * application when no debugger is attached. The dialog's detail text comes from walking the
 * exception's inner-exception chain.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using ERDDiagram.helpers;

namespace ERDDiagram
{
    public partial class App : Application
    {

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
            // Registering the root visual as "mySLapp" lets page script call MainPage's scriptable
            // members, such as SaveDiagram, IsDirty and RefreshNode.
            HtmlPage.RegisterScriptableObject("mySLapp", this.RootVisual);
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With a debugger attached the exception stays unhandled, so it surfaces in the
            // debugger instead of in the dialog.
            if (!System.Diagnostics.Debugger.IsAttached)
            {

                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;

                ChildWindow errorWin = new ErrorWindow(e.ExceptionObject.Message, ConvertToString(e.ExceptionObject) + ": Server Address - " + ClientScript.GetServerUrl());
                errorWin.Show();
            }
        }
        private string ConvertToString(Exception exception)
        {
            string indent = "";
            System.Text.StringBuilder stb = new System.Text.StringBuilder();
            
            // Each pass writes one exception's message and stack trace, then steps to its inner
            // exception. An outer exception with one inner yields two blocks, and the second is
            // prefixed "Inner Exception: ". A null argument yields an empty string.
            while (null != exception)
            {
                stb.Append(indent);
                stb.AppendLine(exception.Message);
                stb.AppendLine(exception.StackTrace);
                indent = "Inner Exception: ";
                exception = exception.InnerException;
            }

            return stb.ToString();

        }
    }
}
