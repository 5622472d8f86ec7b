/*
 * Abstract base holding an integer status code, given at construction and settable afterwards.
 */
namespace Identity.Common.Dto;

public abstract class StatusCodeResponse
{
  public int StatusCode { get; set; }
  
  public StatusCodeResponse(int statusCode)
  {
    StatusCode = statusCode;
  }

}
