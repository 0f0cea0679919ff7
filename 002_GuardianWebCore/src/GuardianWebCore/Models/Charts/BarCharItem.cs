/*
 * Holds four float values and the integer week they belong to.
 */
namespace GuardianWebCore.Models.Charts;

public class BarCharitem
{
    public float Value1 { get; set; }
    public float Value2 { get; set; }
    public float Value3 { get; set; }
    public float Value4 { get; set; }
    public int Week { get; set; }
}
