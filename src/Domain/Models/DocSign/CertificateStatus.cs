/*
 * Certificate status ids; the Thai-named members stand for 3 and 4.
 */
namespace valdaRia.Delivery.Domain.Models.DocSign;

public enum CertificateStatus
{
    หมดอายุ = 3,
    ใช้งาน = 4
}
