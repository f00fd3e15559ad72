/*
 * One access record: document id, action taken, caller IP and access time.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class DocOneAccessLog
{
    public int DocId { get; set; }
    public string Action { get; set; }
    public string IpAddress { get; set; }
    public DateTime DateAccess { get; set; }
}
