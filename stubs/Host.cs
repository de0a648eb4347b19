// Example host: stands in for the host CAD program. It loads the subassembly library beside it,
// creates the subassembly class by its type name and calls its four methods, and no more.
using System;
using System.IO;
using System.Reflection;

namespace Host
{
    internal static class Program
    {
        private static void Main()
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Assembly library = Assembly.LoadFrom(Path.Combine(folder, "RStO12_Tafel_2_Zeile_1_1_V2020.dll"));
            Type type = library.GetType("Subassembly.RStO12_Tafel_2_Zeile_1_1_V2020", true);
            object subassembly = Activator.CreateInstance(type);
            foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
                type.GetMethod(method).Invoke(subassembly, null);
        }
    }
}
