/*
 * Entry point: creates the importer and runs its interactive import.
 */
namespace IMSAppDataExecutable
{
    class Program
    {
        static void Main(string[] args)
        {
            MasterDataCreation Create = new MasterDataCreation();
            Create.createService();

       }
    }
}
