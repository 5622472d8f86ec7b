namespace Identity.Domain.Enum
{
    /// <summary>
    /// One set of states under the several names the code uses: Normal = Active = Valid,
    /// FirstLogin = Fresh, ForgotPassword = Temporary, MandatoryReset = TemporaryResetApplied.
    /// </summary>
    public enum PasswordState
    {
        Normal = 0,
        Active = Normal,
        Valid = Normal,
        FirstLogin = 1,
        Fresh = FirstLogin,
        Expired = 2,
        ForgotPassword = 3,
        Temporary = ForgotPassword,
        MandatoryReset = 4,
        TemporaryResetApplied = MandatoryReset,
        TemporaryAdminSet = 5,
        UserSetPasswordAfterTemporary = 6
    }
}
