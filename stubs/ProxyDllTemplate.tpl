// Stand-in for the host CAD program's proxy template: the subassembly replaces the three tokens
// and compiles this source into its proxy library. Each method prints its name and the tokens' values.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private static void Report(string method)
        {
            Console.WriteLine(method + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void Draw() { Report("Draw"); }

        public void GetLogicalNames() { Report("GetLogicalNames"); }

        public void GetInputParameters() { Report("GetInputParameters"); }

        public void GetOutputParameters() { Report("GetOutputParameters"); }
    }
}
