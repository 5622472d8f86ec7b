/*
 * Builds a response envelope: ResultBase holds the success flag, message, optional reason code and
 * an HTTP status that stays out of the JSON body. Result and FullResult add static factories that
 * fix the status and mostly take the message from LocalizerHelper by enum key, while Result<T> and
 * FullResult<T> also carry a Data payload. A payload-less result converts implicitly into the
 * generic form, so a failure factory can be returned from a method declared to return data.
 */
using System.Text.Json.Serialization;
using Identity.Common.Enum;

namespace Application.Utilities;

public abstract class ResultBase
{
    protected ResultBase(bool success, string message, int httpStatusCode, string? reasonCode = null)
    {
        Success = success;
        Message = message;
        HttpStatusCode = httpStatusCode;
        ReasonCode = reasonCode;
    }

    /// <summary>
    /// JsonIgnore keeps the status out of the serialized body; FullResult repeats it in a
    /// serialized StatusCode property.
    /// </summary>
    [JsonIgnore]
    public int HttpStatusCode { get; init; }
    [JsonPropertyOrder(0)]
    public bool Success { get; private set; }

    [JsonIgnore]
    public bool Failed => !Success;

    [JsonPropertyOrder(1)]
    public string Message { get; init; }
    /// <summary>
    /// Written only when not null; among the factories only Unauthorized and PWD_EXPIRED accept a
    /// reason code.
    /// </summary>
    [JsonPropertyOrder(2)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonCode { get; init; }
}

public class Result : ResultBase
{
    protected Result(bool success, string message, int httpStatusCode, string? reasonCode = null)
        : base(success, message, httpStatusCode, reasonCode) { }

    public static Result Ok() => new(true, LocalizerHelper.GetValue(CommonMessages.Success), 200);

    public static Result Ok<TEnum>(TEnum @enum) where TEnum : Enum  => new(true, LocalizerHelper.GetValue(@enum), 200);
    public static Result Ok(string message)  => new(true, message, 200);
    public  static Result NotFound<TEnum>(TEnum @enum, params object[] args) where TEnum : Enum  => new(false, LocalizerHelper.GetValue(@enum, args), 404);

    public static Result UnprocessableEntity<TEnum>(TEnum @enum, params object[] args) where TEnum : Enum => new(false, LocalizerHelper.GetValue(@enum, args), 422);

    public static Result UnprocessableEntity(string errorMessage) => new(false, errorMessage, 422);
    public static Result Unauthorized(string message, string? reasonCode = null) => new(false, message, 401, reasonCode);
    /// <summary>
    /// 430 is not a standard HTTP status, so clients have to recognise it by number.
    /// </summary>
    public static Result PWD_EXPIRED(string message, string? reasonCode = null) => new(false, message, 430, reasonCode);

    // --------- Result<T> factories ---------
    public static Result<T> Ok<T>(T value, params object[] args) where T : class => new(true, LocalizerHelper.GetValue(CommonMessages.Success, args), value, 200);
    public static Result<T> Ok<TEnum, T>(TEnum @enum, T value, params object[] args) where TEnum : Enum => new(true, LocalizerHelper.GetValue(@enum, args), value, 200);

    public static Result<T> Created<TEnum, T>(TEnum @enum, T value, params object[] args) where TEnum : Enum => new(true, LocalizerHelper.GetValue(@enum, args), value, 201);

    /// <summary>
    /// This is the only failure factory that also returns a payload in Data.
    /// </summary>
    public static Result<T> UnprocessableEntity<TEnum, T>(TEnum @enum, T value, params object[] args) where TEnum : Enum => new(false, LocalizerHelper.GetValue(@enum, args), value, 422);
}

/// <summary>
/// FullResult adds a serialized StatusCode equal to the HTTP status and never sets a reason code;
/// its factories hide Result's with new, but inherited ones such as Unauthorized still return a
/// plain Result.
/// </summary>
public class FullResult : Result
{
    protected FullResult(bool success, string message, int httpStatusCode) : base(success, message, httpStatusCode)
    {
        StatusCode = httpStatusCode;
    }

    public int StatusCode { get; set; }

    // --------- Result factories ---------
    public new static FullResult Ok() => new(true, LocalizerHelper.GetValue(CommonMessages.Success), 200);
    public new static FullResult Ok<TEnum>(TEnum @enum) where TEnum : Enum => new(true, LocalizerHelper.GetValue(@enum), 200);

    // --------- Result<T> factories ---------
    public new static FullResult<T> Ok<T>(T value, params object[] args) where T : class => new(true, LocalizerHelper.GetValue(CommonMessages.Success, args), value, 200);
    /// <summary>
    /// The enum's number becomes the status, so RoleCreationFailed gives 600 and
    /// BadRequestPermissionNotFound gives 400; the same member is also the localization key.
    /// </summary>
    public static  FullResult CustomErrorCode(CustomErrorCodes @enum, params object[] args) => new(false, LocalizerHelper.GetValue(@enum, args), (int)@enum);
    public new static FullResult NotFound<TEnum>(TEnum @enum, params object[] args) where TEnum : Enum => new(false, LocalizerHelper.GetValue(@enum, args), 404);

    public new static FullResult UnprocessableEntity<TEnum>(TEnum @enum, params object[] args) where TEnum : Enum => new(false, LocalizerHelper.GetValue(@enum, args), 422);
    public new static FullResult UnprocessableEntity(string message) => new(false, message, 422);
}
public class Result<T> : ResultBase
{
    internal Result(bool success, string message, T data, int httpStatusCode, string? reasonCode = null)
      : base(success, message, httpStatusCode, reasonCode)
    {
      Data = data;
    }

    [JsonPropertyOrder(3)]
    public T Data { get; init; }

    /// <summary>
    /// A Result.NotFound(...) returned from a method declared as Result&lt;T&gt; keeps its success
    /// flag, message, status and reason code, and Data becomes default(T), null for reference
    /// types.
    /// </summary>
    public static implicit operator Result<T>(Result result) => new(result.Success, result.Message, default(T), result.HttpStatusCode, result.ReasonCode);
}

public class FullResult<T> : ResultBase
{
    internal FullResult(bool success, string message, T data, int httpStatusCode) : base(success, message, httpStatusCode)
    {
        Data = data;
    }

    /// <summary>
    /// Shares order 2 with ReasonCode, which stays null here because this constructor passes none,
    /// so it is never written.
    /// </summary>
    [JsonPropertyOrder(2)]
    public T Data { get; init; }

    /// <summary>
    /// FullResult's StatusCode has no counterpart here, so after conversion the status survives
    /// only in the JSON-ignored HttpStatusCode.
    /// </summary>
    public static implicit operator FullResult<T>(FullResult result) => new(result.Success, result.Message, default(T), result.HttpStatusCode);
}
