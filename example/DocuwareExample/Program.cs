using System;
using System.Threading;
using Belveza.ECM.Migration.DocuwareLibrary;

namespace DocuwareExample
{
    /// <summary>
    /// Loads the archives of one archive folder, prints their fields and checks the archives that
    /// have a database connection.
    /// </summary>
    public static class Program
    {
        public static int Main(String[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: DocuwareExample.exe <archive folder>");
                return 1;
            }
            DocuwareExplorer explorer = new DocuwareExplorer(new DocuwareConfig() { ArchivePath = args[0] });
            explorer.Load();
            foreach (DocuwareArchive arc in explorer.Archives)
            {
                Console.WriteLine("Archive " + arc.Name);
                foreach (DocuwareField field in arc.Fields)
                {
                    Console.WriteLine("  " + field.Name + " (" + field.FieldType + ")");
                }
                // Archives from a reference file keep the connection their database answered on.
                if (arc.Connection == null)
                {
                    continue;
                }
                Console.WriteLine("  Documents: " + arc.GetDocCount());
                using (DocuwareIntegrityChecker checker = new DocuwareIntegrityChecker(arc))
                {
                    ManualResetEvent finished = new ManualResetEvent(false);
                    checker.ProgressFinished += (sender, e) => finished.Set();
                    checker.Start();
                    finished.WaitOne();
                    Console.WriteLine("  Missing pages: " + checker.MissingPageCount);
                }
            }
            return 0;
        }
    }
}
