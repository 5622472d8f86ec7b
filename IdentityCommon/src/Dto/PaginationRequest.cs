/*
 * Carries a requested page size and page number; no range checks happen here.
 */
namespace Identity.Common.Dto;

public class PaginationRequest
{
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
}
