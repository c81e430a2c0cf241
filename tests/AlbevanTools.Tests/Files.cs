/*
 * Makes a new folder under the temp path on each call, writes files there line by line, and runs
 * window code on an STA thread whose exception is rethrown on the calling thread. Pump lets the UI
 * settle, and Field reads private fields.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AlbevanTools.Tests
{
    /// <summary>
    /// Temporary files for a test, and running window code on a thread of its own.
    /// </summary>
    static class Files
    {
        public static string Folder()
        {
            // The GUID in N form keeps each call's folder apart from every other; nothing here
            // deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "albevan-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Write(string folder, string name, params string[] lines)
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(folder);
            // Every line ends in \n, the last one too: Write(f, "a", "x", "y") writes "x\ny\n",
            // and no lines give an empty file.
            File.WriteAllText(path, lines.Length == 0 ? string.Empty : string.Join("\n", lines) + "\n");
            return path;
        }

        public static void Ui(Action action)
        {
            Exception failure = null;
            Thread thread = new Thread(delegate()
            {
                try { action(); }
                catch (Exception e) { failure = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // The wrapper keeps the thread's exception as InnerException and makes the failure
            // surface on the test's own thread.
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        public static void Pump()
        {
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }
    }
}
