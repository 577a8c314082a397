// Does the installer host's part: loads the plug-in, finds its prerequisite by id, sets the version as a
// property grid does, prints Name and Status, and calls Prepare when an archive directory is given.

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using SharpSetup.Prerequisites.Base;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example.exe <version: \"Microsoft Report Viewer Redistributable 2010\" or ReportViewer10> [archive directory]");
                return;
            }
            Type type = Assembly.Load("ReportViewer").GetTypes().First(t => t.GetCustomAttributes(typeof(PrerequisiteIdAttribute), false).Cast<PrerequisiteIdAttribute>().Any(a => a.Id == "reportviewer"));
            PrerequisiteBase prerequisite = (PrerequisiteBase)Activator.CreateInstance(type);
            PropertyDescriptor version = TypeDescriptor.GetProperties(prerequisite)["VersionRequired"];
            version.SetValue(prerequisite, version.Converter.ConvertFromString(args[0]));
            prerequisite.Configuration = new PrerequisiteConfiguration(prerequisite) { Name = "reportviewer" };

            Console.WriteLine(prerequisite.Name);
            PrerequisiteStatus status = prerequisite.Status;
            Console.WriteLine(status.Type);
            Console.WriteLine(status.Description);

            if (args.Length > 1)
            {
                prerequisite.Configuration.Context.ArchiveDirectory = Path.GetFullPath(args[1]);
                Directory.CreateDirectory(prerequisite.Configuration.Context.ArchiveDirectory);
                prerequisite.Prepare();
            }
        }
    }
}
