/*
 * Imports master data from MasterData.xml, in the executable's folder, into a Dynamics
 * organization through the Xrm SDK. createService asks for the URL and credentials, opens an
 * OrganizationServiceProxy, and looks up four ids: portal website, root home page, root business
 * unit and Published state. It then loads the XML into xmlDoc and runs the import steps in a fixed
 * order. CreateRecords upserts records built from typed XML nodes, Createrelationships and
 * AssignSecurityRoles add associations, DeleteStageQueueMapping clears mappings before they are
 * upserted again, and UpdateWebPagesScriptinContentPage writes Memo fields. All steps share
 * Service, xmlDoc, the looked-up ids and the log, so createService must set them first.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security;
using System.ServiceModel.Description;
using System.Threading;
using System.Xml;

namespace IMSAppDataExecutable
{
    public class MasterDataCreation
    {
        /// <summary>
        /// Set only by createService; every other method calls it, so they must run after a
        /// connection exists.
        /// </summary>
        private IOrganizationService Service = null;
        /// <summary>
        /// Counts failed attempts in createService; once it reaches 3 the method stops calling
        /// itself.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Folder holding the running assembly; MasterData.xml is read from here, not from the
        /// current directory.
        /// </summary>
        private string AssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Loaded once in createService; every step reads its records by XPath below the document
        /// element.
        /// </summary>
        private XmlDocument xmlDoc = new XmlDocument();
        /// <summary>
        /// These four ids are filled by the lookups in createService and substituted by
        /// CreateRecords for EntityReference nodes naming those entities; each stays null when its
        /// lookup finds nothing.
        /// </summary>
        public string websiteId;
        public string rootbusinessunitId;
        public string publishingId;
        public string webpageId;
        /// <summary>
        /// A relative path, so the log file is created in the process's current directory.
        /// </summary>
        private Log log = new Log("DataImportLog");

        public void createService()
        {
            Console.Write("Enter the Organisation Url - ");
            string strOrgUrl = Console.ReadLine();
            Console.Write("Enter the UserName - ");
            string StrUserName = Console.ReadLine();
            Console.Write("Enter the PassWord - ");
            string strPassWord = Console.ReadLine();
            ClientCredentials Credentials = new ClientCredentials();
            Credentials.UserName.UserName = StrUserName;
            Credentials.UserName.Password = strPassWord;
            // Makes the connection below use TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                // An invalid URL makes new Uri throw, which the outer catch handles like any other
                // failure.
                Service = new OrganizationServiceProxy(new Uri(strOrgUrl), null, Credentials, null);

                if (Service != null)
                {

                    // The first website named Custom Portal; its id replaces every adx_website
                    // reference in the XML.
                    QueryExpression queryWebsite = new QueryExpression("adx_website");
                    queryWebsite.ColumnSet = new ColumnSet(true);
                    queryWebsite.Criteria.AddCondition("adx_name", ConditionOperator.Equal, "Custom Portal");
                    EntityCollection entityWeb = Service.RetrieveMultiple(queryWebsite);
                    if (entityWeb.Entities.Count > 0)
                    {
                        websiteId = entityWeb.Entities[0].Id.ToString();
                    }

                    QueryExpression queryWebPage = new QueryExpression("adx_webpage");
                    // The Home page flagged adx_isroot; its id replaces adx_webpage references.
                    queryWebPage.Criteria.AddCondition("adx_name", ConditionOperator.Equal, "Home");
                    queryWebPage.Criteria.AddCondition("adx_isroot", ConditionOperator.Equal, true);
                    EntityCollection entityWebPage = Service.RetrieveMultiple(queryWebPage);
                    if (entityWebPage.Entities.Count > 0)
                    {
                        webpageId = entityWebPage.Entities[0].Id.ToString();
                    }

                    QueryExpression queryBusinessUnit = new QueryExpression("businessunit");
                    // The business unit with no parent; its id replaces businessunit references
                    // marked defaultbu.
                    queryBusinessUnit.Criteria.AddCondition("parentbusinessunitid", ConditionOperator.Null);
                    EntityCollection businessUnitEntity = Service.RetrieveMultiple(queryBusinessUnit);
                    if (businessUnitEntity.Entities.Count > 0)
                    {
                        rootbusinessunitId = businessUnitEntity.Entities[0].Id.ToString();
                    }

                    QueryExpression queryPublishingState = new QueryExpression("adx_publishingstate");
                    // The Published state; its id replaces adx_publishingstate references.
                    queryPublishingState.Criteria.AddCondition("adx_name", ConditionOperator.Equal, "Published");
                    EntityCollection publishingStateEntity = Service.RetrieveMultiple(queryPublishingState);
                    if (publishingStateEntity.Entities.Count > 0)
                    {
                        publishingId = publishingStateEntity.Entities[0].Id.ToString();
                    }
                    //Its updated in this level intentionally Considering that the queue should be created before the cases are added.


                    List<string> CreateEntitiesList = new List<string>(new string[] { "queue", "mims_businessprocessflow","mims_businessprocessflowstage","adx_webform", "adx_webformstep", "adx_webformstep", "mims_casetype"
                        , "mims_questionnaireconfiguration", "mims_country", "mims_emailtemplatestaging"
                        ,"mims_masterforms","mims_mastercaseconfiguration","mims_configurationstepsforquestionnarie", "businessunit","mims_category","mims_masterdocuments"
                        ,"mims_masterletters","mims_mastersteps","mims_casestepsconfig","mims_casetabsconfig","mims_configuration","mims_integrationsconfig"
                        ,"mims_masterattorneyconfiguration", "mims_usembassy","mims_taskcategories", "mims_tags"
                        ,"adx_entityform","adx_entitylist","adx_webtemplate","adx_pagetemplate","adx_webpage","adx_webfile","annotation","adx_sitemarker"
                        ,"adx_sitesetting","adx_contentsnippet","adx_webrole","adx_entitypermission","adx_webformmetadata","adx_entityformmetadata" , "team","mims_documentsconfig"});


                    Console.WriteLine("Service Created....");


                    // If the XML cannot be loaded, the failure is only logged and the method
                    // returns before any record is written.
                    try { xmlDoc.Load(AssemblyPath + "\\MasterData.xml"); }
                    catch (Exception ex) { log.Write("Loading MasterData File Issue" + ex.Message); return; }

                    // The lists run in the given order; adx_webformstep appears twice, so its
                    // steps are upserted in two passes.
                    CreateRecords(CreateEntitiesList);
                    Createrelationships();
                    AssignSecurityRoles("teamupdate");
                    // queueupdate nodes are built as queue records, a second queue pass after
                    // teams and relationships.
                    CreateRecords(new List<String>() { "queueupdate" });
                    // Existing stage-queue mappings are deleted first, so the upsert that follows
                    // starts from the XML set instead of adding to old records.
                    DeleteStageQueueMapping("mims_stagequeuemapping");
                    CreateRecords(new List<String>() { "mims_stagequeuemapping", "mims_stagequeuemappingupdate" });
                    UpdateWebPagesScriptinContentPage("adx_webpageupdate");
                    Console.WriteLine("Data Creation Completed..... \n Press any key to close this window.....");
                    Console.ReadKey();


                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above lands here, not only a login failure. The
                // method calls itself to prompt again when count is 0, 1 or 2, so after the fourth
                // failed attempt it returns silently.
                if (count < 3)
                {
                    count = count + 1;
                    Console.WriteLine("Service creation failed , kindly enter Valid Credentials" + ex.Message);
                    log.Write("Service creation failed, kindly enter Valid Credentials" + ex.Message);
                    createService();
                }

            }

        }

        /// <summary>
        /// Upserts every record under each named element, one record per XML node. A failed record
        /// is logged and skipped without stopping the loop.
        /// </summary>
        public void CreateRecords(List<string> CreateEntitiesList)
        {

            // Holds the last Uniqueidentifier value parsed in this call and is used only in the
            // error log; it is not reset per record.
            String strrecordid = string.Empty;
            // Counts how often adx_webformstep has come up in this call's list: with the main list
            // it is 1 on the first pass and 2 on the second.
            int webformstepcount = 0;
            foreach (string CreateEntities in CreateEntitiesList)
            {
                Console.WriteLine(CreateEntities + " Entity Creation Started");
                log.Write(CreateEntities + " Entity Creation Started");


                if (CreateEntities == "adx_webformstep")
                {
                    webformstepcount++;
                }
                string entityname = CreateEntities;
                // The two update names read their own element but build records of the base
                // entity, e.g. queueupdate selects queueupdate/queue and creates queue records.
                if (CreateEntities == "queueupdate")
                {
                    entityname = "queue";
                }
                else if (CreateEntities == "mims_stagequeuemappingupdate")
                {
                    entityname = "mims_stagequeuemapping";
                }
                else
                {
                    entityname = CreateEntities;
                }


                // For a plain name like mims_country this selects mims_country/mims_country below
                // the document element.
                XmlNodeList nodesforentity = xmlDoc.DocumentElement.SelectNodes(CreateEntities + "/" + entityname);

                foreach (XmlNode xnrecord in nodesforentity)
                {
                    try
                    {
                        // Only child nodes that carry a type attribute become fields; untyped
                        // children are ignored.
                        Entity CreateEntity = new Entity(entityname);


                        foreach (XmlNode xnchildnodes in xnrecord.ChildNodes)
                        {


                            String attributename = xnchildnodes.Name;

                            // adx_startstep is never written for web forms here. adx_nextstep is
                            // left out on the first web form step pass, so the first pass upserts
                            // steps without that link and the second pass upserts the same steps
                            // with it.
                            if (CreateEntities == "adx_webform" && attributename == "adx_startstep") { }

                            else if (CreateEntities == "adx_webformstep" && attributename == "adx_nextstep" && webformstepcount == 1) { }

                            else
                            {

                                String attributevalue = xnchildnodes.InnerText;

                                if (xnchildnodes.Attributes != null && xnchildnodes.Attributes["type"] != null)
                                {
                                    switch (xnchildnodes.Attributes["type"].Value)
                                    {
                                        case "EntityReference":
                                            string logicalName = xnchildnodes.Attributes["LogicalName"].Value;
                                            // For these four targets the id in the XML is replaced
                                            // by the one found in createService. A businessunit
                                            // reference is replaced only when its third XML
                                            // attribute is defaultbu; other business units keep
                                            // their XML id.
                                            if (logicalName == "adx_website" || logicalName == "adx_webpage" || (logicalName == "businessunit" && xnchildnodes.Attributes[2].Value == "defaultbu") || logicalName == "adx_publishingstate")
                                            {
                                                switch (logicalName)
                                                {
                                                    case "adx_website":
                                                        attributevalue = websiteId;
                                                        break;
                                                    case "adx_webpage":
                                                        attributevalue = webpageId;
                                                        break;
                                                    case "businessunit":
                                                        attributevalue = rootbusinessunitId;
                                                        break;
                                                    case "adx_publishingstate":
                                                        attributevalue = publishingId;
                                                        break;
                                                }
                                            }
                                            // If the substituted id is null because its lookup
                                            // found nothing, or the text is not a GUID, the Guid
                                            // constructor throws and the outer catch logs and
                                            // skips the whole record.
                                            CreateEntity.Attributes[attributename] = new EntityReference(logicalName, new Guid(attributevalue));
                                            // sets attribute type as record
                                            break;
                                        case "OptionSet":
                                            // The text is the numeric option value, e.g. 1 becomes
                                            // OptionSetValue(1).
                                            CreateEntity.Attributes[attributename] = new OptionSetValue(Convert.ToInt32(attributevalue));
                                            break;
                                        case "Uniqueidentifier":
                                            strrecordid = attributevalue;
                                            // Sets the record's primary id rather than a field, so
                                            // the upsert updates the record with this id if it
                                            // exists and otherwise creates it with this id.
                                            CreateEntity.Id = Guid.Parse(attributevalue);
                                            break;
                                        case "Boolean":
                                            CreateEntity.Attributes[attributename] = Convert.ToBoolean(attributevalue);
                                            break;
                                        case "Integer":
                                            // A non-numeric value makes Parse throw, and the
                                            // record is skipped by the outer catch.
                                            CreateEntity.Attributes[attributename] = Int32.Parse(attributevalue);
                                            break;
                                        case "Decimal":
                                            CreateEntity.Attributes[attributename] = Decimal.Parse(attributevalue);
                                            break;
                                        case "DateTime":
                                            // Parsed with the invariant culture, so the same text
                                            // gives the same date on any machine locale.
                                            CreateEntity.Attributes[attributename] = Convert.ToDateTime(attributevalue, CultureInfo.InvariantCulture);
                                            break;
                                        default:
                                            // Any other type name, such as String, stores the
                                            // inner text as a string.
                                            CreateEntity.Attributes[attributename] = attributevalue;
                                            break;
                                    }
                                }
                            }
                        }


                        try
                        {
                            var upsertReq = new UpsertRequest
                            {
                                Target = CreateEntity
                            };
                            // A failed upsert is logged here and the loop moves on to the next
                            // record.
                            Service.Execute(upsertReq);
                        }

                        catch (Exception ex)
                        {

                            log.Write("Upsert req Entityname " + CreateEntity.LogicalName + " entiti id : " + CreateEntity.Id + " Exception " + ex.Message);
                        }

                    }

                    catch (Exception ex)
                    {

                        // Reached when building the record fails. strrecordid may hold an earlier
                        // record's id when this record failed before its own id node.
                        log.Write(CreateEntities + " Entity Record issue : " + ex.Message + " of Id : " + strrecordid + "  Exception " + ex.Message);
                    }

                }





                log.Write(CreateEntities + " Entity Creation Ended");
                Console.WriteLine(CreateEntities + " Entity Creation Ended");





            }



        }

        /// <summary>
        /// Associates existing records as listed in the XML, one Associate call per node under each
        /// relationship element.
        /// </summary>
        public void Createrelationships()
        {
            try
            {
                // Each name is the XML element to read. The relationship name comes from each
                // node's fourth attribute, except for three elements that are overridden below.
                List<string> CreateRelationships = new List<string>(new string[] { "mims_category_mastercaseconfiguration","mims_mastercaseconfiguration_mims_maste", "mims_masterletters_mastercaseconfiguration"
                    ,"mims_mims_mastercaseconfiguration_mims_email", "mims_mims_casetabsconfig_mims_mastercaseconf", "mims_casestepsconfig_category"
                    , "adx_entitypermission_webrole"});
                foreach (string createrelation in CreateRelationships)
                {
                    log.Write(createrelation + " Relationsip Build Started");

                    // Selects elements with this name directly under the document element; each of
                    // their child nodes describes one Associate call.
                    XmlNodeList nodesforentity = xmlDoc.DocumentElement.SelectNodes(createrelation);

                    foreach (XmlNode xnrelationship in nodesforentity)
                    {
                        foreach (XmlNode xnchildnodes in xnrelationship.ChildNodes)
                        {

                            EntityReferenceCollection EntityRefCollection = new EntityReferenceCollection();

                            // Attributes are read by position, so the XML must keep the order:
                            // record id, target entity name, source entity name, relationship
                            // name.
                            String recordid = xnchildnodes.Attributes[0].Value;
                            String entityReferenceName = xnchildnodes.Attributes[1].Value;

                            String entityname = xnchildnodes.Attributes[2].Value;
                            String relationShipname = xnchildnodes.Attributes[3].Value;
                            // Takes the first targetids child. If a node has none, the indexer
                            // gives null and SelectNodes throws, and the outer catch logs it and
                            // ends all remaining relationships.
                            XmlNodeList xntargetidnodelist = xnchildnodes.SelectNodes("targetids")[0].SelectNodes("targetid");
                            // For these three element names the attribute value is replaced by a
                            // fixed relationship name.
                            if (createrelation == "mims_mims_casetabsconfig_mims_mastercaseconf")
                            {
                                relationShipname = "mims_mims_casetabsconfig_mims_mastercaseconfig";
                            }
                            else if( createrelation=="mims_mims_mastercaseconfiguration_mims_email")
                            {
                                relationShipname = "mims_mims_mastercaseconfiguration_mims_emailte";
                            }
                            else if(createrelation== "mims_mastercaseconfiguration_mims_maste")
                            {
                                relationShipname = "mims_mastercaseconfiguration_mims_masterf";
                            }

                            

                            foreach (XmlNode value in xntargetidnodelist)
                            {
                                // The text of the first child, the GUID of one related record.
                                String targetid = value.ChildNodes[0].Value;
                                EntityRefCollection.Add(new EntityReference(entityReferenceName, new Guid(targetid)));
                            }

                            try
                            {
                                // Links all collected targets to the record in one call; a failure
                                // is logged for this node only.
                                Service.Associate(entityname, new Guid(recordid), new Relationship(relationShipname), EntityRefCollection);
                            }

                            catch (Exception ex)
                            {

                                log.Write(relationShipname + " Entity Record issue : " + ex.Message + " of Id : " + recordid);
                            }


                        }

                    }

                    log.Write(createrelation + " Relationsip Build Ended");

                }

            }
            catch (Exception ex)
            {
                log.Write("Issue in Relationship : " + ex.Message);
            }


        }

        /// <summary>
        /// Reads teams under strEntityname through TeamIds. For each team it finds the first role
        /// whose name equals the name read from the team's XML and whose business unit is the fixed
        /// id in the query, then associates that role with the team.
        /// </summary>
        public void AssignSecurityRoles(string strEntityname)
        {
            log.Write("Assign security roles Started");
            Dictionary<string, string> teamList = new Dictionary<string, string>();
            teamList = TeamIds(strEntityname, teamList);

            foreach (KeyValuePair<string, string> entry in teamList)
            {
                // SecurityElement.Escape escapes XML special characters in the name, so the
                // FetchXML stays well formed.
                string fetchrole = @"<fetch version='1.0' output-format='xml-platform' mapping='logical' distinct='false'>
                                              <entity name='role'>
                                                <attribute name='name' />
                                                <attribute name='businessunitid' />
                                                <attribute name='roleid' />
                                                <order attribute='name' descending='false' />
                                                <filter type='and'>
                                                  <condition attribute='name' operator='eq' value='" + SecurityElement.Escape(entry.Value) + @"' />
                                                  <condition attribute='businessunitid' operator='eq' uitype='businessunit' value='CCE77A83-CF72-E711-80EE-3863BB353D80' />
                                                </filter>
                                              </entity>
                                            </fetch>";
                // This call is outside the try, so a failed query leaves the method and reaches
                // createService's catch.
                EntityCollection rolecollection = Service.RetrieveMultiple(new FetchExpression(fetchrole));
                if (rolecollection != null && rolecollection.Entities.Count > 0)
                {
                    try
                    {
                        // teamroles_association ties the team to the role; a failure is logged per
                        // team and the loop continues.
                        Service.Associate("team", new Guid(entry.Key), new Relationship("teamroles_association"), new EntityReferenceCollection() { new EntityReference("role", rolecollection.Entities[0].Id) });
                    }
                    catch (Exception ex)
                    {

                        log.Write("Error in Assigning Security Roles" + entry.Key + ex.Message);
                    }
                }

            }
            log.Write("Assign security roles Ended");

        }

        /// <summary>
        /// Fills and returns the dictionary passed in, mapping team id to name. For each team node,
        /// the Uniqueidentifier child gives the key and any other typed child gives the value, with
        /// the last such child winning.
        /// </summary>
        public Dictionary<string, string> TeamIds(string strEntityname, Dictionary<string, string> TeamIds)
        {
            // Declared outside the loop, so a team missing one of these nodes reuses the previous
            // team's value.
            String id = "";
            string teamname = "";
            try
            {


                XmlNodeList nodesforentity = xmlDoc.DocumentElement.SelectNodes(strEntityname + "/team");

                foreach (XmlNode xnteam in nodesforentity)
                {
                    try
                    {


                        foreach (XmlNode xnchildnodes in xnteam.ChildNodes)
                        {
                            String attributename = xnchildnodes.Name;
                            String attributevalue = xnchildnodes.InnerText;

                            if (xnchildnodes.Attributes != null && xnchildnodes.Attributes["type"] != null)
                            {
                                switch (xnchildnodes.Attributes["type"].Value)
                                {

                                    case "Uniqueidentifier":
                                        id = attributevalue;
                                        break;
                                    default:
                                        teamname = attributevalue;
                                        break;

                                }
                            }
                        }
                        // A duplicate id makes Add throw; the catch logs it and that team is
                        // skipped.
                        TeamIds.Add(id, teamname);
                    }

                    catch (Exception ex)
                    {

                        log.Write("Error with teamid:" + id + ex.Message);
                    }

                }


            }
            catch (Exception ex)
            {
                log.Write("Error with teamid:" + id + ex.Message);
            }

            return TeamIds;
        }

        /// <summary>
        /// For each adx_webpage under strEntityname, finds a matching web page by name and updates
        /// it with the page's Memo fields.
        /// </summary>
        public void UpdateWebPagesScriptinContentPage(string strEntityname)
        {
            log.Write("WebPages Entity Update Started ");

            try
            {

                XmlNodeList nodesforentity = xmlDoc.DocumentElement.SelectNodes(strEntityname + "/adx_webpage");

                foreach (XmlNode xnwebpage in nodesforentity)
                {
                    // Reset for each XML page, so a Memo node that comes before that page's
                    // adx_name node finds no match and is not written.
                    EntityCollection webPageCollection = new EntityCollection();
                    Entity UpdateEntity = new Entity("adx_webpage");

                    foreach (XmlNode xnchildnodes in xnwebpage.ChildNodes)
                    {
                        String attributename = xnchildnodes.Name;
                        String attributevalue = xnchildnodes.InnerText;

                        if (xnchildnodes.Attributes != null && xnchildnodes.Attributes["type"] != null)
                        {
                            switch (xnchildnodes.Attributes["type"].Value)
                            {
                                case "String":
                                    if (attributename == "adx_name")
                                    {
                                        // Only pages with adx_isroot false and an
                                        // adx_rootwebpageid set are matched, which leaves out the
                                        // root page of the same name.
                                        QueryExpression webpagequery = new QueryExpression()
                                        {
                                            EntityName = "adx_webpage",
                                            ColumnSet = new ColumnSet(true),
                                        };
                                        var filterwebpageexpression = new FilterExpression(LogicalOperator.And);
                                        filterwebpageexpression.Conditions.Add(new ConditionExpression("adx_name", ConditionOperator.Equal, attributevalue));
                                        filterwebpageexpression.Conditions.Add(new ConditionExpression("adx_isroot", ConditionOperator.Equal, false));
                                        filterwebpageexpression.Conditions.Add(new ConditionExpression("adx_rootwebpageid", ConditionOperator.NotNull));
                                        webpagequery.Criteria = filterwebpageexpression;
                                        webPageCollection = Service.RetrieveMultiple(webpagequery);
                                    }
                                    break;
                                    case "Memo":
                                    // Fields add up on UpdateEntity, so each Memo node sends an
                                    // update with every Memo field read so far, and only to the
                                    // first match.
                                    UpdateEntity.Attributes[attributename] = attributevalue;
                                    if (webPageCollection.Entities.Count > 0)
                                    {
                                        UpdateEntity.Id = webPageCollection.Entities[0].Id;
                                        try
                                        {
                                            Service.Update(UpdateEntity);
                                            log.Write("udpated " + webPageCollection.Entities[0].Attributes["adx_name"]);
                                        }
                                        catch (Exception)
                                        {
                                            // Logs only the record id; the exception text is
                                            // dropped.
                                            log.Write("WebPages update entityid " + UpdateEntity.Id);
                                        }

                                    }



                                    break;
                            }
                        }
                    }


                }
                log.Write("WebPages Entity Update Ended ");
                // Waits three seconds before control returns to createService.
                Thread.Sleep(3000);

            }


            catch (Exception ex)
            {
                log.Write("Error in updateWebPages :" + ex.Message);
            }
        }

        /// <summary>
        /// Deletes every record of strEntityname that the query returns, one Delete per record;
        /// each failure is logged and the loop continues.
        /// </summary>
        public void DeleteStageQueueMapping(string strEntityname)
        {
            // No ColumnSet is set, so only ids come back, which is all Delete needs.
            QueryExpression queryStageQueue = new QueryExpression(strEntityname);
            // Outside any try, so a failed query propagates to createService's catch.
            EntityCollection stageQueueEntity = Service.RetrieveMultiple(queryStageQueue);
            if (stageQueueEntity.Entities.Count > 0)
            {
                foreach(var entity in stageQueueEntity.Entities)
                {
                    try
                    {
                        Service.Delete(entity.LogicalName, entity.Id);
                    }
                    catch(Exception ex)
                    {
                        log.Write("Error in Deleting Stage Queue Mappings :" + ex.Message);
                    }
                    
                }
               
            }
           
        }
    }
}
