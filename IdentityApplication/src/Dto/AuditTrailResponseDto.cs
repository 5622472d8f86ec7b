/*
 * Turns a stored AuditTrail into a response. The event type becomes both its number and a label
 * from ResourceFileHelper. The metadata JSON is parsed, walked recursively and serialized again,
 * with every string value found as a key of permissionLookup replaced by its mapped value. Object
 * property names are never changed; numbers, booleans and nulls pass through unchanged.
 */
using System.Text.Json.Nodes;
using Identity.Application.HelperServices;
using Identity.Domain.Entities;

namespace Identity.Application.Dto
{
    /// <summary>
    /// An audit event with its label, and its metadata with each permission name replaced by its
    /// display name.
    /// </summary>
    public class AuditTrailResponseDto
    {
        /// <summary>
        /// Null or empty MetaDataJson gives null MetaData, and so does the JSON literal null,
        /// because Parse returns null and ShowPermissionNames passes null through. Malformed JSON
        /// makes JsonNode.Parse throw, so construction fails.
        /// </summary>
        public AuditTrailResponseDto(AuditTrail audit, Dictionary<string, string> permissionLookup)
        {
            Id = audit.Id;
            UserId = audit.UserId;
            TenantId = audit.TenantId;
            EventTime = audit.EventTime;
            EventTypeId = (int)audit.TypeOfEvent;
            EventType = ResourceFileHelper.GetAuditTrailEventType(audit.TypeOfEvent);
            Actor = audit.Actor;
            MetaData = string.IsNullOrEmpty(audit.MetaDataJson) ? null : ShowPermissionNames(JsonNode.Parse(audit.MetaDataJson), permissionLookup)?.ToJsonString();
        }

        public long Id { get; set; }
        public string? UserId { get; set; }
        public string? TenantId { get; set; }
        public DateTime EventTime { get; set; }
        public int EventTypeId { get; set; }
        public string? EventType { get; set; }
        public string? Actor { get; set; }
        public string? MetaData { get; set; }

        private static JsonNode? ShowPermissionNames(JsonNode? node, Dictionary<string, string> permissionLookup)
        {
            switch (node)
            {
                case JsonObject obj:
                    // The keys are copied to a list first because assigning obj[key] while
                    // enumerating obj would change the collection being enumerated.
                    foreach (var key in obj.Select(p => p.Key).ToList())
                        obj[key] = ShowPermissionNames(obj[key]?.DeepClone(), permissionLookup);
                    return obj;
                case JsonArray array:
                    // Array elements are replaced in place by index, using the same detached-copy
                    // step as object values.
                    for (int i = 0; i < array.Count; i++)
                        array[i] = ShowPermissionNames(array[i]?.DeepClone(), permissionLookup);
                    return array;
                // Only string values are looked up, using the dictionary's own comparer. Example:
                // with "UserManagement" mapped to "User management", ["UserManagement", 5] becomes
                // ["User management", 5].
                case JsonValue value when value.TryGetValue(out string? text) && permissionLookup.TryGetValue(text, out var displayName):
                    return JsonValue.Create(displayName);
                default:
                    return node;
            }
        }
    }
}
