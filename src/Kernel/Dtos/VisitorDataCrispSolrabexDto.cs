/*
 * Carries a visitor's email address and nickname, both strings.
 */
namespace valdaRia.Domain.Core.Dtos;

public class VisitorDataCrispSolrabexDto
{
    public string Email { get; set; }
    public string Nickname { get; set; }
}
