namespace valdaRia.Domain.Core.Models;

public class CpaSetting
{
}
