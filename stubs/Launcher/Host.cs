// Stand-in for the Silverlight out-of-browser host: what only the plug-in knows (how the
// program was started, the answers to message boxes and file dialogs, the printer) comes from here.
// The launcher answers from standard input; a test from its own queue.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Launcher
{
    public enum Start { OutOfBrowser, OutOfBrowserWithoutElevation, InBrowserInstalled, InBrowserNotInstalled }

    public class Host : IHost
    {
        private readonly Func<string> readAnswer;
        private readonly Action<string> write;
        private bool installed;

        public Host(Start start, Func<string> readAnswer, Action<string> write)
        {
            Start = start;
            this.readAnswer = readAnswer;
            this.write = write;
        }

        public Start Start { get; }
        public bool IsRunningOutOfBrowser { get { return Start == Start.OutOfBrowser || Start == Start.OutOfBrowserWithoutElevation; } }
        public bool HasElevatedPermissions { get { return Start == Start.OutOfBrowser; } }
        /// <summary>
        /// Only NotInstalled or Installed come from here, whereas Silverlight's InstallState also
        /// has Installing and InstallFailed.
        /// </summary>
        public InstallState InstallState { get { return Start == Start.InBrowserNotInstalled && !installed ? InstallState.NotInstalled : InstallState.Installed; } }

        /// <summary>Every message box shown: its caption and text.</summary>
        public List<string> Messages { get; } = new List<string>();
        public List<int> PrintedPages { get; } = new List<int>();
        public List<string> Scripts { get; } = new List<string>();

        private string Ask(string question)
        {
            write(question);
            string answer = readAnswer();
            // When input runs out, this stub throws, whereas a real message box or file dialog
            // waits for the user.
            if (answer == null) throw new InvalidOperationException("No answer for: " + question);
            return answer.Trim();
        }

        public MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton button)
        {
            Messages.Add((string.IsNullOrEmpty(caption) ? "" : caption + ": ") + text);
            string choices = button == MessageBoxButton.OKCancel ? "OK/Cancel" : "OK";
            string answer = Ask("MessageBox " + (string.IsNullOrEmpty(caption) ? "" : "[" + caption + "] ") + text + " (" + choices + ")?");
            if (button == MessageBoxButton.OKCancel && answer.Equals("Cancel", StringComparison.OrdinalIgnoreCase)) return MessageBoxResult.Cancel;
            return MessageBoxResult.OK;
        }

        public string[] OpenFile(string filter, bool multiselect)
        {
            string answer = Ask("OpenFileDialog (" + filter + ")" + (multiselect ? " files separated by ;" : "") + ", empty cancels:");
            return answer.Length == 0 ? null : answer.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        public void Printed(string documentName, int pages)
        {
            PrintedPages.Add(pages);
            write("Printed " + pages + " page(s) of " + documentName);
        }

        /// <summary>
        /// The script is only recorded and logged, never run, whereas Silverlight's
        /// HtmlPage.Window.Eval runs it in the browser and returns its result.
        /// </summary>
        public void Eval(string script)
        {
            Scripts.Add(script);
            Console.Error.WriteLine("HtmlPage.Window.Eval: " + script);
        }

        public bool Install()
        {
            installed = Ask("Install application: install this application on this computer? (Yes/No)").Equals("Yes", StringComparison.OrdinalIgnoreCase);
            if (installed) write("Installed. Start the program with no options to run it out of the browser.");
            return installed;
        }
    }
}
