/*
 * Numbers every permission: values from -1000 down mark special states, while positive values from
 * 2 upward each name one operation. An enum converts to and from its number, and ToString() and
 * Enum.Parse go through member names, so renumbering or renaming an existing member changes what a
 * stored number or name means. A new member needs an unused number, because a repeated one makes
 * it an alias; 1, 8, 97, 163 to 165 and 169 to 197 are free.
 */
namespace Identity.Common.Enum;

public enum PermissionsEnum
{
    /// <summary>
    /// These four lie far below zero, apart from every grant number.
    /// </summary>
    None = -1000,
    UnAuthorized = -1001,
    EnableUnrestricted = -1002,
    BypassPermissionCheck = -1003,

    OutboundView = 2,

    Aggregation = 3,
    AggregationView = 4,

    Decomission = 5,
    DecomissionView = 6,

    InboundReleaseToQuality = 7,

    InboundReject = 9,

    OutboundShipOut = 10,

    VerifyStatus = 11,
    UploadFile = 12,
    Disaggregation = 13,

    PartnerCreate = 14,
    PartnerView = 15,

    InboundAutoAccept = 16,

    InboundCreateOrder = 17,
    InboundUpdateOrder = 18,
    OutboundCreateOrder = 19,

    ItemView = 20,

    ProductView = 21,
    ProductCreate = 22,
    ProductImport = 23,

    InboundCreateInboundFile = 24,
    OutboundUpdateOrder = 25,
    InboundFileView = 26,

    ReportView = 27,

    UserManagement = 28,

    //Reports
    ViewProductAvailabilityReport = 29,
    ViewProductQuantityReport = 30,
    ViewProductBySupplierReport = 31,
    ViewDashboardStatistics = 32,
    ViewProductChartsReport = 33,

    PackView = 34,
    ReActivate = 35,
    RePrint = 36,
    PackByAggregate = 37,
    PackByRemove = 38,
    // The aliases stand just before the members they name; placed after them, ToString() of
    // the member gives the alias's name.
    SecureSupervisor = superadmin,
    superadmin = 39,
    POS_Sell = 40,

    ProductEdit = 41,

    SO_Add = 42,
    SO_Delete = 43,
    SO_Edit = 44,
    SO_Reject = 45,
    SO_View = 46,
    SO_Approve = 47,
    SO_Assign = 48,
    SO_Push = 49,

    Machine_View = 50,
    GetArea = 51,
    ProductionService_ReleaseUnderProduction = 52,

    SO_UnAssign = 53,
    SO_DownloadSerials = 54,
    SO_Release = 55,
    SO_Complete = 56,
    SO_Pause = 57,

    Machine_Add = 58,
    Machine_Delete = 59,
    Machine_Edit = 60,
    UpdateTenantSettings = 61,
    AddTenantSettings = 62,

    NonSerializedOperations = 63,

    MO_View = 64,
    MO_Add = 65,
    MO_Edit = 66,
    MO_Delete = 67,
    MO_ScanToPick = 68,
    MO_ScanToDeliver = 69,
    MO_SubmitPick = 70,
    MO_SubmitDeliver = 71,
    MappingProductWithSku = 72,

    /// <summary>
    /// AcceptShipmentWithExpiredShelfLife and AllowUserToAcceptExpiredItems are both 73, so
    /// comparing against either name matches the same permission.
    /// </summary>
    AcceptShipmentWithExpiredShelfLife = AllowUserToAcceptExpiredItems,
    AllowUserToAcceptExpiredItems = 73,
    BlindReceive_Create = 74,

    CycleCount_View = 75,
    CycleCount_Create = 76,
    CycleCount_Update = 77,
    CycleCount_Start = 78,
    CycleCount_Cancel = 79,
    CycleCount_Remove = 80,
    CycleCount_Complete = 81,

    ItemVerification = 82,
    AdhocCycleCount_Create = 83,
    AdhocWithoutSupplier = 84,
    InboundOrderNonSerialized = 85,
    InboundAdhocNonSerialized = 86,
    OutboundOrderNonSerialized = 87,
    OutboundAdhocNonSerialized = 88,
    DownloadEventDocument = 89,
    MO_ScanToPickNonSerialized = 90,
    MO_ScanToRemoveNonSerialized = 91,
    MO_ScanToDeliverNonSerialized = 92,
    MO_DeliverNonSerialized = 93,

    CancelShipping = 94,

    CreateComplyReceive = 95,
    AddToStock = 96,

    /// <summary>
    /// 97 is skipped here: AddToStock is 96 and SGTIN_Generator is 98.
    /// </summary>
    SGTIN_Generator = 98,
    SSCC_Generator = 99,

    InputAdaptorView = 100,
    DashboardView = 101,
    CreateSubInventory = 102,
    ViewSubInventories = 103,
    UpdateSubInventory = 104,
    DeleteSubInventory = 105,
    GenerateSerialsAggregated = 106,
    InboundNotReceivedOrders = 107,
    InboundReceivedOrders = 108,
    InboundPartialReceivedOrders = 109,
    OutboundNotShippedOrders = 110,
    OutboundShippedOrders = 111,
    OutboundPartialShippedOrders = 112,
    InboundInProgressOrders = 113,
    OutboundInProgressOrders = 114,

    CommissionNotReceivedOrders = 115,
    CommissionReceivedOrders = 116,
    CommissionPartialReceivedOrders = 117,
    CommissionInProgressOrders = 118,

    AllowAggregationFastScan = 119,

    ReprintSerialGeneratorOrders = 120,
    UploadNewTenant = 121,
    CommissionOrder = 122,
    CommissionOrderClose = 123,
    VirtualMapping = 124,
    PackByOrderByExistingSSCC = 125,
    PackByAddByExistingSSCC = 126,
    PackByReprintByExistingSSCC = 127,
    PackByRemoveByExistingSSCC = 128,
    ViolatePackageCapacity = 129,

    NonSerializedActivation = 130,
    NonSerializedDecommission = 131,
    NonSerializedDispense = 132,
    CancelDispense = 133,
    CreateMapping = 134,
    ViewPermitNumber = 135,
    CreatePermitNumber = 136,
    EditPermitNumber = 137,
    ViewTenantSetting = 138,

    //deserialized cancelshipping
    CreateDeserializedCancelShipping = 139,
    ViewDeserializedCancelShippingHistory = 140,
    ResendDeserializedCancelShipping = 141,

    //VPointOutbound
    VPointOutboundView = 142,
    VPointOutboundShipOut = 143,
    VPointOutboundCreateOrder = 144,
    VPointOutboundUpdateOrder = 145,

    VPointOutboundNotShippedOrders = 146,
    VPointOutboundShippedOrders = 147,
    VPointOutboundPartialShippedOrders = 148,
    VPointOutboundInProgressOrders = 149,

    VPointCreateDeserializedCancelShipping = 150,
    VPointViewDeserializedCancelShippingHistory = 151,
    VPointResendDeserializedCancelShipping = 152,

    VPointAdhocOutboundView = 153,

    SecurityAuditTrailView = 154,

    EditCommissionOrder = 155,
    CreateCommissionOrder = 156,
    DeserializedVerifyStatus = 157,

    ViewReceiveByOrder = 158,
    ViewAdhoc = 159,
    ViewAddToStock = 160,
    ViewComplyReceive = 161,
    ViewBlindReceive = 162,
    
    //Return Transfer Order
    ViewReturnTransferOrder = 166,
    
    ScanInboundorder= 167,
    SplitInboundorder= 168,

    /// <summary>
    /// Numbering jumps from 168 to 198 here, and 163 to 165 were already skipped before
    /// ViewReturnTransferOrder.
    /// </summary>
    ScanAdhocInboundorder = 198,
    RetryComplyReceive= 199,
    
    AutoShipOutFile = 200,
    EditeShipmentFileId = 201,

    /// <summary>
    /// 202 is the highest value; a member added below this one needs a comma after it.
    /// </summary>
    AutomaticAcceptCommission = 202

}
