/*
 * Member names are lowercase, so ToString() yields the extension text directly.
 */
namespace Identity.Common.Enum;

public enum FileExtensionsEnum
{
    xls,
    xlsx
}
