// Test helper: starts the program through the launcher's host code, with the answers to message
// boxes and file dialogs queued by the test, in a home folder of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using Launcher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArtHistoryFlashcards.Tests
{
    public sealed class TestApp
    {
        /// <summary>
        /// The process id in the folder name keeps separate test processes from sharing a folder.
        /// </summary>
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "ahf-tests-" + Environment.ProcessId);

        /// <summary>
        /// Runs before any test, so paths taken from these variables point into Home.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnHome()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
        }

        /// <summary>
        /// Each Session gets its own Host, fed the queued answers and collecting output lines.
        /// </summary>
        private TestApp(Start start, bool closeMacWindow = true)
        {
            Session = new Session(new Host(start, NextAnswer, Output.Add));
            Session.Start();
            if (closeMacWindow && start == Start.OutOfBrowser) Do("click OKButton");
        }

        public Queue<string> Answers { get; } = new Queue<string>();
        public List<string> Output { get; } = new List<string>();
        public Session Session { get; }
        public Host Host { get { return Session.Host; } }

        /// <summary>Starts the program on an empty store and an empty home folder; OK closes the MAC Addresses window unless kept.</summary>
        public static TestApp StartFresh(Start start = Start.OutOfBrowser, bool closeMacWindow = true)
        {
            // Removing the isolated store makes every fresh start begin empty. Restart skips this
            // so that saved data survives.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.Remove();
            }
            if (Directory.Exists(Home)) Directory.Delete(Home, true);
            Directory.CreateDirectory(Home);
            return new TestApp(start, closeMacWindow);
        }

        /// <summary>Starts the program again on what the last run left.</summary>
        public static TestApp Restart(Start start = Start.OutOfBrowser)
        {
            return new TestApp(start);
        }

        private string NextAnswer()
        {
            // A question with no queued answer fails and names the last output line.
            Assert.True(Answers.Count > 0, "Unexpected question: " + (Output.Count > 0 ? Output[Output.Count - 1] : ""));
            return Answers.Dequeue();
        }

        /// <summary>Runs launcher commands, answering the questions they raise with answers, in order.</summary>
        public string Do(string command, params string[] answers)
        {
            foreach (string answer in answers) Answers.Enqueue(answer);
            string output = Session.Execute(command);
            // A leftover answer means a question the test expected never came.
            Assert.True(Answers.Count == 0, "Unanswered: " + string.Join(", ", Answers));
            return output;
        }

        /// <summary>
        /// The screen is rendered again each time this property is read.
        /// </summary>
        public string Screen { get { return Session.Show(); } }
    }
}
