// Stand-in for the CRM organisation service. These machines have no organisation host, and the
// SDK's own OrganizationServiceProxy cannot import the service's WCF metadata under Mono, so this
// class takes its place. The organisation is an XML file, the SDK's EntityCollection written with
// DataContractSerializer, at the Url's local path; every change is written back to that file.
// Sign-in is not rebuilt: the credentials are taken as given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Sdk.Client
{
    public class OrganizationServiceProxy : IOrganizationService
    {
        private readonly string path;
        private readonly EntityCollection records;
        private readonly DataContractSerializer serializer = new DataContractSerializer(typeof(EntityCollection));

        /// <summary>
        /// Reads the organisation file; a missing or unreadable file throws.
        /// </summary>
        public OrganizationServiceProxy(Uri uri, Uri homeRealmUri, ClientCredentials clientCredentials, ClientCredentials deviceCredentials)
        {
            // The URI's local path is read as the organisation file, and the home realm and both
            // credentials are ignored, so no sign-in happens or fails here, unlike the SDK proxy,
            // which authenticates with them against the service at the URI.
            path = uri.LocalPath;
            using (FileStream stream = File.OpenRead(path))
            {
                records = (EntityCollection)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Records of the query's entity for which every condition holds. A FetchExpression gives
        /// its entity name and its conditions' attribute and value, all compared with eq.
        /// </summary>
        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            string entityName;
            List<ConditionExpression> conditions = new List<ConditionExpression>();
            // Only the top-level conditions are read, and all of them must hold; the ColumnSet,
            // nested filters, the filter operator and link entities are ignored. The stored
            // records themselves come back with every attribute, whereas the SDK returns only the
            // requested columns.
            QueryExpression expression = query as QueryExpression;
            if (expression != null)
            {
                entityName = expression.EntityName;
                conditions.AddRange(expression.Criteria.Conditions);
            }
            else
            {
                XmlDocument fetch = new XmlDocument();
                fetch.LoadXml(((FetchExpression)query).Query);
                entityName = fetch.SelectSingleNode("fetch/entity").Attributes["name"].Value;
                foreach (XmlNode condition in fetch.SelectNodes("//condition"))
                {
                    if (condition.Attributes["operator"].Value != "eq")
                    {
                        throw new NotSupportedException("Fetch operator " + condition.Attributes["operator"].Value);
                    }
                    conditions.Add(new ConditionExpression(condition.Attributes["attribute"].Value, ConditionOperator.Equal, condition.Attributes["value"].Value));
                }
            }

            EntityCollection result = new EntityCollection();
            result.EntityName = entityName;
            foreach (Entity record in records.Entities)
            {
                if (record.LogicalName == entityName && conditions.TrueForAll(condition => Holds(record, condition)))
                {
                    result.Entities.Add(record);
                }
            }
            return result;
        }

        private static bool Holds(Entity record, ConditionExpression condition)
        {
            object stored = record.Contains(condition.AttributeName) ? record[condition.AttributeName] : null;
            switch (condition.Operator)
            {
                case ConditionOperator.Null:
                    return stored == null;
                case ConditionOperator.NotNull:
                    return stored != null;
                case ConditionOperator.Equal:
                    object value = condition.Values[0];
                    if (stored is EntityReference)
                    {
                        return ((EntityReference)stored).Id == new Guid(value.ToString());
                    }
                    if (stored is bool)
                    {
                        return (bool)stored == Convert.ToBoolean(value);
                    }
                    return stored != null && string.Equals(stored.ToString(), value.ToString(), StringComparison.OrdinalIgnoreCase);
                default:
                    throw new NotSupportedException("Condition operator " + condition.Operator);
            }
        }

        /// <summary>
        /// Serves UpsertRequest alone: creates the target, with its own Id or a new one, or merges
        /// its attributes into the stored record.
        /// </summary>
        public OrganizationResponse Execute(OrganizationRequest request)
        {
            UpsertRequest upsert = request as UpsertRequest;
            if (upsert == null)
            {
                // Any request other than UpsertRequest throws here, while the SDK proxy sends
                // every request to the service.
                throw new NotSupportedException(request.RequestName + " request");
            }
            Entity target = upsert.Target;
            Entity stored = Find(target.LogicalName, target.Id);
            bool created = stored == null;
            if (created)
            {
                stored = new Entity(target.LogicalName, target.Id == Guid.Empty ? Guid.NewGuid() : target.Id);
                records.Entities.Add(stored);
            }
            Merge(target, stored);
            Save();
            UpsertResponse response = new UpsertResponse();
            response.Results["RecordCreated"] = created;
            response.Results["Target"] = stored.ToEntityReference();
            return response;
        }

        /// <summary>
        /// Stores one link record per related entity, named after the relationship, holding a
        /// reference to each side. A link that is already there is refused.
        /// </summary>
        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            foreach (EntityReference related in relatedEntities)
            {
                Entity link = new Entity(relationship.SchemaName, Guid.NewGuid());
                link[entityName + "id"] = new EntityReference(entityName, entityId);
                link[related.LogicalName + "id"] = related;
                foreach (Entity record in records.Entities)
                {
                    if (record.LogicalName == link.LogicalName && SameSides(record, link))
                    {
                        throw new InvalidOperationException("Cannot insert duplicate key: " + relationship.SchemaName + " already links " + entityId + " and " + related.Id);
                    }
                }
                records.Entities.Add(link);
            }
            Save();
        }

        private static bool SameSides(Entity record, Entity link)
        {
            foreach (KeyValuePair<string, object> side in link.Attributes)
            {
                if (!record.Contains(side.Key) || ((EntityReference)record[side.Key]).Id != ((EntityReference)side.Value).Id)
                {
                    return false;
                }
            }
            return true;
        }

        public void Update(Entity entity)
        {
            Merge(entity, Existing(entity.LogicalName, entity.Id));
            Save();
        }

        public void Delete(string entityName, Guid id)
        {
            records.Entities.Remove(Existing(entityName, id));
            Save();
        }

        public Guid Create(Entity entity)
        {
            // Create, Retrieve and Disassociate throw NotSupportedException in this stub instead
            // of calling the service as the SDK proxy does.
            throw new NotSupportedException("Create");
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            throw new NotSupportedException("Retrieve");
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException("Disassociate");
        }

        private Entity Find(string entityName, Guid id)
        {
            foreach (Entity record in records.Entities)
            {
                if (record.LogicalName == entityName && record.Id == id)
                {
                    return record;
                }
            }
            return null;
        }

        private Entity Existing(string entityName, Guid id)
        {
            Entity record = Find(entityName, id);
            if (record == null)
            {
                throw new InvalidOperationException(entityName + " With Id = " + id + " Does Not Exist");
            }
            return record;
        }

        private static void Merge(Entity source, Entity target)
        {
            foreach (KeyValuePair<string, object> attribute in source.Attributes)
            {
                target[attribute.Key] = attribute.Value;
            }
        }

        private void Save()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                serializer.WriteObject(writer, records);
            }
        }
    }
}
