namespace Identity.Domain.Enum
{
    /// <summary>
    /// Supply-chain stakeholder kinds, as written in the "type" column of the tenants sheet.
    /// </summary>
    public enum StakeholderType
    {
        Manufacturer = 1,
        Importer = 2,
        Distributor = 3,
        Wholesaler = 4,
        LogisticsProvider = 5,
        Pharmacy = 6,
        Hospital = 7,
        Clinic = 8,
        Retailer = 9,
        Regulator = 10
    }
}
