/*
 * Bit flags: 1 and 2 combine, so 3 enables both features and 0 enables none.
 */
namespace valdaRia.Domain.Core.Enums;

[Flags]
public enum EnabledFeatures
{
    None = 0,
    SearchDocSubmitFiles = 1,
    SearchDocSubmitFilesRdStatus = 2
}
