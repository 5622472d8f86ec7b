/*
 * Names the settings a tenant can carry, each pinned to an explicit integer from 1 to 34, so a
 * key's number stays the same if members are reordered.
 */
namespace Identity.Common.Enum
{

    public enum TenantSettingKeys
    {
        /// <summary>
        /// Starting at 1 means the default value 0 matches no key.
        /// </summary>
        ConnectionString = 1,
        FileCheckAPIUrl = 2,
        GetFilesUrl = 3,
        AllowQualityCheckWithoutReceiving = 4,
        AutomaticDissAggregateNonOutBound = 5,
        AutomaticDissAggregateOutBound = 6,
        SSCCGeneratorAPIURL = 7,
        extension_digit = 8,
        HomogenousNotOrganizedContainerLabel = 9,
        SettingsProviderURI = 10,
        AllowReleaseBeforeComplete = 11,
        AllowAutoDownload = 12,
        AllowUnpackBeforeReceving = 13,
        DistributeGTINMapping = 14,
        FileResStrategy = 15,
        FileCheckAPI = 16,
        MixedContainerLabel = 17,
        ExceedPercentage = 18,
        AllowExceedQuantityLimit = 19,
        HomogenousNotOrganizedContainerLabellvl1 = 20,
        HomogenousNotOrganizedContainerLabellvl2 = 21,
        HomogenousNotOrganizedContainerLabellvl3 = 22,
        HomogenousNotOrganizedContainerLabellvl4 = 23,
        PackByOrderNewBatch = 24,
        BlindReceiveItemsAutoAccepted = 25,
        BlindReceiveReporting = 26,
        AllowCheckingTheExpirationDate = 27,
        AllowedPeriod = 28,
        PackByOrderHomogenousLabel = 29,
        PackByOrderHomogenousLabellvl1 = 30,
        PackByOrderHomogenousLabellvl2 = 31,
        PackByOrderHomogenousLabellvl3 = 32,
        PackByOrderHomogenousLabellvl4 = 33,
        /// <summary>
        /// Highest number; C# accepts duplicate enum values, so a new key needs an unused number
        /// such as 35.
        /// </summary>
        PackByOrderMixedContainerLabel = 34
    }
}
