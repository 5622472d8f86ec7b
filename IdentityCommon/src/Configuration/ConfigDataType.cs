/*
 * Value kinds a config key can declare; only Bool and Int get special formatting.
 */
namespace Identity.Common.Configuration;
public enum ConfigDataType
{
    Bool, 
    Int, 
    String, 
    Json,
    Enum
}
