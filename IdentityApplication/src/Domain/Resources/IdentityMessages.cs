namespace Identity.Domain.Resources
{
    /// <summary>
    /// Message keys; LocalizerHelper reads their texts from IdentityMessages.resx.
    /// </summary>
    public enum IdentityMessages
    {
        General,
        UsersNotExist,
        PermissionNotUnderUser,
        Success
    }
}
