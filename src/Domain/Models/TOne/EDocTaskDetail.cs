namespace valdaRia.Delivery.Domain.Models.TOne;

public class EDocTaskDetail
{
    public string AccountNo { get; set; }
    public string DocumentNo { get; set; }
    public bool IsCompleted { get; set; }
    public int EmailQty { get; set; }
    public int SendTypeId { get; set; }
    public int PrintDeliveryTypeId { get; set; }
}
