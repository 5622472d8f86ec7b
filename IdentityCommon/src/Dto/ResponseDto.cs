/*
 * Generic response shape holding a payload, a message and an integer code.
 */
namespace Identity.Common.Dto;

public class ResponseDto<T>
{
    public T Data { get; set; }
    public string Message { get; set; }
    public int Code { get; set; }
}
