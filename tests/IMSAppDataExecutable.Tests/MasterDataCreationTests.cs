/*
 * xUnit tests that import the shipped MasterData.xml once and check the organisation records, link
 * records, DataImportLog and console output that the import leaves. A few tests start their own
 * ImportRun with other data or other prompt answers. ShippedImport is a class fixture, so xUnit
 * builds its single run before the first test of MasterDataCreationTests and passes it to each
 * test's constructor. The tests that use that shared run only read its results. Every ImportRun
 * swaps the console and rewrites MasterData.xml and DataImportLog, which is why test
 * parallelisation is switched off for the assembly.
 */
using Microsoft.Xrm.Sdk;
using System;
using System.IO;
using Xunit;

// Console, MasterData.xml next to the program and DataImportLog are shared by every run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IMSAppDataExecutable.Tests
{
    /// <summary>
    /// The shipped MasterData.xml imported once, after an empty Url that is asked again.
    /// </summary>
    public class ShippedImport
    {
        /// <summary>
        /// Each connection try takes three answers. The three empty ones make one failed try, and
        /// "{org}", "admin" and "secret" then connect to a fresh copy of the organisation file.
        /// </summary>
        public readonly ImportRun Run = new ImportRun(ImportRun.Shipped(), "", "", "", "{org}", "admin", "secret");
    }

    public class MasterDataCreationTests : IClassFixture<ShippedImport>
    {
        private const string Team = "b0000000-0000-0000-0000-000000000009";
        private const string Queue = "b0000000-0000-0000-0000-000000000001";
        private readonly ImportRun run;

        public MasterDataCreationTests(ShippedImport shipped)
        {
            run = shipped.Run;
        }

        [Fact]
        public void Connect_AsksAgainAfterAnEmptyUrlAndGoesOn()
        {
            // Exactly one failure is expected, because the second try in the shared run succeeds.
            Assert.Equal(1, ImportRun.Count(run.Output, "Service creation failed"));
            Assert.Contains("Service creation failed", run.Log);
            Assert.Contains("Service Created....", run.Output);
        }

        [Fact]
        public void Connect_GivesUpAfterThreeMoreTries()
        {
            // The nine empty answers make three failed tries. The run is expected to stop there,
            // so the missing path and the "{org}" try after it are never used, which is why
            // "Service Created" must not appear.
            ImportRun failed = new ImportRun(ImportRun.Shipped(), "", "", "", "", "", "", "", "", "", "/nowhere/organisation.xml", "", "", "{org}", "admin", "secret");

            Assert.Equal(3, ImportRun.Count(failed.Output, "Service creation failed"));
            Assert.DoesNotContain("Service Created", failed.Output);
        }

        [Fact]
        public void SiteLookups_ReplaceReferencedIds_BusinessUnitOnlyWithDefaultbu()
        {
            Entity webFile = run.Record("adx_webfile", "b0000000-0000-0000-0000-000000000008");
            Assert.Equal(new Guid("a0000000-0000-0000-0000-000000000001"), webFile.GetAttributeValue<EntityReference>("adx_websiteid").Id);
            Assert.Equal(new Guid("a0000000-0000-0000-0000-000000000003"), webFile.GetAttributeValue<EntityReference>("adx_parentpageid").Id);
            Assert.Equal(new Guid("a0000000-0000-0000-0000-000000000007"), webFile.GetAttributeValue<EntityReference>("adx_publishingstateid").Id);
            Entity unit = run.Record("businessunit", "b0000000-0000-0000-0000-000000000007");
            Assert.Equal(new Guid("a0000000-0000-0000-0000-000000000005"), unit.GetAttributeValue<EntityReference>("parentbusinessunitid").Id);
            Entity team = run.Record("team", Team);
            // Unlike the site lookups above, the team's business unit is compared with a fixed id,
            // which the test name ties to defaultbu.
            Assert.Equal(new Guid("cce77a83-cf72-e711-80ee-3863bb353d80"), team.GetAttributeValue<EntityReference>("businessunitid").Id);
        }

        [Fact]
        public void CreateRecords_UpsertsTypedFieldsConverted_UntypedAndStartStepLeftOut()
        {
            // The typed fields arrive converted: an option set, a bool, an int, a decimal and a
            // DateTime. The untyped mims_notes and the web form's adx_startstep are expected to be
            // left out of the upsert.
            Entity configuration = run.Record("mims_mastercaseconfiguration", "b0000000-0000-0000-0000-000000000006");
            Assert.Equal("Work visa", configuration["mims_name"]);
            Assert.Equal(2, configuration.GetAttributeValue<OptionSetValue>("mims_casetype").Value);
            Assert.True((bool)configuration["mims_isactive"]);
            Assert.Equal(7, configuration["mims_sequence"]);
            Assert.Equal(125.50m, configuration["mims_fee"]);
            Assert.Equal(new DateTime(2024, 3, 31, 10, 15, 0), configuration["mims_effectivefrom"]);
            Assert.False(configuration.Contains("mims_notes"));
            Assert.False(run.Record("adx_webform", "b0000000-0000-0000-0000-000000000002").Contains("adx_startstep"));
            Entity step = run.Record("adx_webformstep", "b0000000-0000-0000-0000-000000000003");
            Assert.Equal(new Guid("b0000000-0000-0000-0000-000000000004"), step.GetAttributeValue<EntityReference>("adx_nextstep").Id);
        }

        [Fact]
        public void CreateRecords_LogsABadRecordAndSendsNextStepOnTheSecondPassOnly()
        {
            // The first country's Integer field holds "none", so that record should fail and be
            // logged, while the second country still goes in with 44. The step's adx_nextstep
            // reference also holds "none".
            string data = "<root><mims_country>"
                + "<mims_country><mims_countryid type='Uniqueidentifier'>c0000000-0000-0000-0000-000000000001</mims_countryid><mims_code type='Integer'>none</mims_code></mims_country>"
                + "<mims_country><mims_countryid type='Uniqueidentifier'>c0000000-0000-0000-0000-000000000002</mims_countryid><mims_code type='Integer'>44</mims_code></mims_country>"
                + "</mims_country><adx_webformstep>"
                + "<adx_webformstep><adx_webformstepid type='Uniqueidentifier'>c0000000-0000-0000-0000-000000000003</adx_webformstepid><adx_nextstep type='EntityReference' LogicalName='adx_webformstep'>none</adx_nextstep></adx_webformstep>"
                + "</adx_webformstep></root>";

            ImportRun bad = new ImportRun(data, "{org}", "admin", "secret");

            Assert.Contains("mims_country Entity Record issue", bad.Log);
            Assert.Null(bad.Record("mims_country", "c0000000-0000-0000-0000-000000000001"));
            Assert.Equal(44, bad.Record("mims_country", "c0000000-0000-0000-0000-000000000002")["mims_code"]);
            // The step record exists, so its first upsert went through without adx_nextstep. A
            // count of exactly one logged step issue then shows that the bad reference was sent on
            // one pass only.
            Assert.NotNull(bad.Record("adx_webformstep", "c0000000-0000-0000-0000-000000000003"));
            Assert.Equal(1, ImportRun.Count(bad.Log, "adx_webformstep Entity Record issue"));
            Assert.Contains("Data Creation Completed", bad.Output);
        }

        [Fact]
        public void Createrelationships_AssociatesUnderTheReplacedName()
        {
            // Link ignores which side is which and matches a link record by relationship name and
            // both referenced ids.
            Assert.NotNull(run.Link("mims_mastercaseconfiguration_mims_masterf", "b0000000-0000-0000-0000-000000000006", "b0000000-0000-0000-0000-000000000005"));
        }

        [Fact]
        public void AssignSecurityRoles_GivesTheTeamItsRole()
        {
            // The team is expected to be linked to the role record a0…06 of the organisation copy.
            Assert.NotNull(run.Link("teamroles_association", Team, "a0000000-0000-0000-0000-000000000006"));
        }

        [Fact]
        public void QueueUpdate_AddsFieldsToTheQueue()
        {
            Entity queue = run.Record("queue", Queue);
            Assert.Equal("Case Intake", queue["name"]);
            Assert.Equal(new Guid(Team), queue.GetAttributeValue<EntityReference>("ownerid").Id);
        }

        [Fact]
        public void StageQueueMappings_ReplaceTheOldOnes()
        {
            // The mapping a0…08 that was already in the organisation copy must be gone, and the
            // imported mapping b0…10 takes its place pointing at the queue.
            Assert.Null(run.Record("mims_stagequeuemapping", "a0000000-0000-0000-0000-000000000008"));
            Entity mapping = run.Record("mims_stagequeuemapping", "b0000000-0000-0000-0000-000000000010");
            Assert.Equal("Intake mapping", mapping["mims_name"]);
            Assert.Equal(new Guid(Queue), mapping.GetAttributeValue<EntityReference>("mims_queueid").Id);
        }

        [Fact]
        public void WebPageContent_UpdatesTheContentPageNotTheRoot()
        {
            // Only page a0…02 gets the script, and page a0…03 must stay without the attribute.
            Assert.Equal("document.title = 'Immigration cases';", run.Record("adx_webpage", "a0000000-0000-0000-0000-000000000002")["adx_customjavascript"]);
            Assert.False(run.Record("adx_webpage", "a0000000-0000-0000-0000-000000000003").Contains("adx_customjavascript"));
        }

        [Fact]
        public void Log_HoldsEachStepAndTheRunEndsCompleted()
        {
            // The step names are matched exactly as the program writes them into the log.
            Assert.Contains("queue Entity Creation Started", run.Log);
            Assert.Contains("adx_entitypermission_webrole Relationsip Build Ended", run.Log);
            Assert.Contains("Assign security roles Ended", run.Log);
            Assert.Contains("mims_stagequeuemappingupdate Entity Creation Ended", run.Log);
            Assert.Contains("WebPages Entity Update Ended", run.Log);
            Assert.Contains("Data Creation Completed.....", run.Output);
        }

        [Fact]
        public void Log_CreatesTheMissingFolderOfItsFile()
        {
            // The folder is a new GUID under the temp path, so it does not exist until Log creates
            // it.
            string logFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "DataImportLog");

            new Log(logFile).Write("line");

            // A single Write is expected to append one line ending with Environment.NewLine.
            Assert.Equal("line" + Environment.NewLine, File.ReadAllText(logFile));
        }

        [Fact]
        public void WithoutMasterData_TheRunLogsAndStops()
        {
            // A null argument deletes MasterData.xml next to the program, so the run finds no data
            // file.
            ImportRun missing = new ImportRun(null, "{org}", "admin", "secret");

            Assert.Contains("Loading MasterData File Issue", missing.Log);
            Assert.DoesNotContain("Entity Creation Started", missing.Log);
            Assert.DoesNotContain("Data Creation Completed", missing.Output);
            // Nothing is upserted, so the organisation copy should still hold only the eight
            // records it was copied with.
            Assert.Equal(8, missing.Records.Length);
        }
    }
}
