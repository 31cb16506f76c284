using System;
using System.Collections;
using exceptional;

namespace example
{
    /// <summary>
    /// Installs the crash handlers, prints the system info and the assembly attributes, and saves
    /// a screenshot as example.png beside the exe.
    /// </summary>
    class Program
    {
        static void Main()
        {
            handlers.addHandler();
            Console.WriteLine(handlers.SysInfoString(true));
            foreach (DictionaryEntry attrib in handlers.getAssemblyAttribs())
            {
                Console.WriteLine("{0}: {1}", attrib.Key, attrib.Value);
            }
            handlers.screenshot("example.png");
        }
    }
}
