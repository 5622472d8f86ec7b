namespace Identity.Domain.Enum
{
    public enum ActionStatusEnum
    {
        Success = 1,
        Error = 2
    }

    /// <summary>
    /// The services' ResponseDto codes: 1 ok, 2 failed.
    /// </summary>
    public enum Response
    {
        Success = 1,
        BadRequest = 2
    }
}
