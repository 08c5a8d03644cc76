using Microsoft.Xrm.Sdk;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace IMSAppDataExecutable.Tests
{
    /// <summary>
    /// One run of createService as Program.Main starts it: the prompts answered from the given
    /// lines ("{org}" stands for a fresh copy of stubs/organisation.xml), the given MasterData.xml
    /// next to the program (none when null), then the organisation file and DataImportLog read back.
    /// </summary>
    public class ImportRun
    {
        // The program reads MasterData.xml next to its assembly, which the test runner may have
        // shadow-copied away from the build output that holds the test's own files.
        public static readonly string ProgramFolder = Path.GetDirectoryName(typeof(MasterDataCreation).Assembly.Location);
        public static readonly string BuildFolder = AppDomain.CurrentDomain.BaseDirectory;
        public string Output;
        public string Log;
        public Entity[] Records;

        public ImportRun(string masterData, params string[] answers)
        {
            string dataFile = Path.Combine(ProgramFolder, "MasterData.xml");
            File.Delete(dataFile);
            if (masterData != null)
            {
                File.WriteAllText(dataFile, masterData);
            }
            string organisation = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.Copy(Path.Combine(BuildFolder, "organisation.xml"), organisation);
            File.Delete("DataImportLog");

            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(string.Join("\n", answers).Replace("{org}", organisation) + "\n"));
            try
            {
                new MasterDataCreation().createService();
            }
            finally
            {
                Console.SetOut(console);
            }
            Output = output.ToString();
            Log = File.ReadAllText("DataImportLog");
            using (FileStream stream = File.OpenRead(organisation))
            {
                Records = ((EntityCollection)new DataContractSerializer(typeof(EntityCollection)).ReadObject(stream)).Entities.ToArray();
            }
            File.Delete(organisation);
        }

        public static string Shipped()
        {
            return File.ReadAllText(Path.Combine(BuildFolder, "shipped", "MasterData.xml"));
        }

        public Entity Record(string logicalName, string id)
        {
            return Records.SingleOrDefault(record => record.LogicalName == logicalName && record.Id == new Guid(id));
        }

        public Entity Link(string relationship, string entityId, string relatedId)
        {
            return Records.SingleOrDefault(record => record.LogicalName == relationship
                && record.Attributes.Values.OfType<EntityReference>().Select(side => side.Id).OrderBy(id => id)
                    .SequenceEqual(new[] { new Guid(entityId), new Guid(relatedId) }.OrderBy(id => id)));
        }

        public static int Count(string text, string part)
        {
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }
    }
}
