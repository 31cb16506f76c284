// Stand-in for the single-instance helper: a named mutex that the first instance holds while it
// runs.
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    public static class SingleInstance<TApplication> where TApplication : ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;

        /// <summary>
        /// True for the first instance; false while another instance holds the mutex.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            bool firstInstance;
            singleInstanceMutex = new Mutex(true, uniqueName, out firstInstance);
            return firstInstance;
        }

        public static void Cleanup()
        {
            singleInstanceMutex.ReleaseMutex();
            singleInstanceMutex.Close();
        }
    }
}
