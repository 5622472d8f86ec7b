/*
 * Data shapes for tenant work: summaries, listing, editing with an uploaded image, creation, id
 * lists, settings, partner mapping and bulk upload from a spreadsheet. Bulk upload reports each
 * tenant row as an UploadTenantsResults. It splits configuration rows into valid
 * TenantConfiguration rows and InvalidRow entries, each keeping its worksheet row number and a
 * reason. TenantConfigurations regroups a configuration row into keyed settings plus the tenant
 * ids they target.
 */
using Microsoft.AspNetCore.Http;

namespace Identity.Application.Dto.TenantDto
{
    public class TenantInfoDto
    {
        public string? TenantId { get; set; }
        public string? TenantName { get; set; }
        public string? Logo { get; set; }
        /// <summary>
        /// Permission names as strings; the list starts empty rather than null.
        /// </summary>
        public List<string> Permissions { get; set; } = new();
    }

    public class TenantDto
    {
        public string Id { get; set; }
        public string? Name { get; set; }
        public string? Label { get; set; }
        public string? Logo { get; set; }
        public bool IsActive { get; set; }
        public bool IsVirtual { get; set; }
        public string? OwnerGLN { get; set; }
        public string? OwnerName { get; set; }
        /// <summary>
        /// Unlike the other properties, countryCode starts lower-case.
        /// </summary>
        public string? countryCode { get; set; }
    }

    public class TenantEditDto
    {
        public string TenantId { get; set; }
        public string? Name { get; set; }
        /// <summary>
        /// An IFormFile binds from multipart form data, so this DTO arrives as a form post rather
        /// than JSON.
        /// </summary>
        public IFormFile? Photo { get; set; }
    }

    public class TenantCreateRequestDto
    {
        public string? Name { get; set; }
        public string? OwnerId { get; set; }
    }

    public class TenatnsIdsListDto
    {
        /// <summary>
        /// The list starts empty, so a body without TenantIds gives an empty list rather than null.
        /// </summary>
        public List<string> TenantIds { get; set; } = new();
    }

    public class TenantSettingDto
    {
        public string? Key { get; set; }
        public string? Value { get; set; }
    }

    /// <summary>
    /// One row of the "TenantConfigurations" sheet.
    /// </summary>
    public class TenantConfiguration
    {
        /// <summary>
        /// The tenants the row applies to, as one text value.
        /// </summary>
        public string? Tenants { get; set; }
        /// <summary>
        /// Each setting column's name joins three parts with underscores, like the dash-joined keys
        /// of TenantConfigurations, e.g. Host_SFTP_SCM.
        /// </summary>
        public string? Subscriptions_General_SC { get; set; }
        public string? Host_SFTP_SCM { get; set; }
        public string? UserName_SFTP_SCM { get; set; }
        public string? Password_SFTP_SCM { get; set; }
        public string? Path_SFTP_SCM { get; set; }
        /// <summary>
        /// The port is kept as text, so nothing here checks that it is a number.
        /// </summary>
        public string? Port_SFTP_SCM { get; set; }
    }

    /// <summary>
    /// A configuration row's settings keyed "Name-Section-Provider", with the tenant ids it applies
    /// to ("*" for every tenant).
    /// </summary>
    public class TenantConfigurations
    {
        public Dictionary<string, string> Configurations { get; set; } = new();
        public List<string> Tenants { get; set; } = new();
    }

    public class UploadTenantsResults
    {
        /// <summary>
        /// A parameterless constructor is needed for deserialization and object initializers; the
        /// other constructor sets every property at once.
        /// </summary>
        public UploadTenantsResults()
        {
        }

        public UploadTenantsResults(bool stored, string message, string? id, string? name, string? ownerId, string? ownerName, string? countryCode, string? stakeholderType)
        {
            // Stored says whether the row was saved, and Message carries the outcome text for that
            // row.
            Stored = stored;
            Message = message;
            Id = id;
            Name = name;
            OwnerId = ownerId;
            OwnerName = ownerName;
            CountryCode = countryCode;
            StakeholderType = stakeholderType;
        }

        public bool Stored { get; set; }
        public string? Message { get; set; }
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? OwnerId { get; set; }
        public string? OwnerName { get; set; }
        public string? CountryCode { get; set; }
        public string? StakeholderType { get; set; }
    }

    /// <summary>
    /// The checked tenant rows, and the valid and invalid configuration rows.
    /// </summary>
    public class BulkUpload
    {
        public List<UploadTenantsResults> tenantsResults { get; set; } = new();
        /// <summary>
        /// Item1 holds the valid rows and Item2 the rejected ones. The property has no initializer,
        /// so both lists are null until it is assigned.
        /// </summary>
        public (List<TenantConfiguration>, List<InvalidRow<TenantConfiguration>>) ConfigurationsResult { get; set; }
    }

    /// <summary>
    /// A sheet row that failed validation; RowNumber is the worksheet row.
    /// </summary>
    public class InvalidRow<T>
    {
        public InvalidRow(int rowNumber, T obj, string message)
        {
            RowNumber = rowNumber;
            Obj = obj;
            Message = message;
        }

        public int RowNumber { get; set; }
        /// <summary>
        /// The row as it was read, kept beside the failure reason in Message.
        /// </summary>
        public T Obj { get; set; }
        public string Message { get; set; }
    }

    public class PartnersToTenantMappingRequestDto
    {
        /// <summary>
        /// Ids of the tenants to map as partners; the list starts empty.
        /// </summary>
        public List<string> PartnerIds { get; set; } = new();
    }
}
