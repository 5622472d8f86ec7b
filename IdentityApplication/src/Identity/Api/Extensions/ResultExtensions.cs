using Application.Utilities;
using Identity.Common.Dto;
using Identity.Domain.Enum;

namespace Identity.Api.Extensions
{
    public enum ErrorType
    {
        Unauthorized,
        Unprocessable,
        Failure
    }

    /// <summary>
    /// A failed result's kind and message; it converts to its message.
    /// </summary>
    public record Error(ErrorType Type, string Message)
    {
        public static implicit operator string(Error error) => error.Message;
    }

    public static class ResultExtensions
    {
        /// <summary>
        /// 401 is Unauthorized, 422 Unprocessable, any other failure Failure.
        /// </summary>
        public static TOut Match<TOut>(this ResultBase result, Func<ResultBase, TOut> onSuccess, Func<Error, TOut> onFailure)
        {
            if (result.Success)
                return onSuccess(result);
            var type = result.HttpStatusCode switch
            {
                401 => ErrorType.Unauthorized,
                422 => ErrorType.Unprocessable,
                _ => ErrorType.Failure
            };
            return onFailure(new Error(type, result.Message));
        }

        /// <summary>
        /// Code 1 is success; any other code is Unprocessable.
        /// </summary>
        public static TOut Match<T, TOut>(this ResponseDto<T> response, Func<T, TOut> onSuccess, Func<Error, TOut> onFailure) =>
            response.Code == (int)ActionStatusEnum.Success ? onSuccess(response.Data) : onFailure(new Error(ErrorType.Unprocessable, response.Message));
    }
}
