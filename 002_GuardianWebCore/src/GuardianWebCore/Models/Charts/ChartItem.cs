/*
 * Holds one integer value with its source, colour and exploded flag.
 */
namespace GuardianWebCore.Models.Charts;

public class ChartItem
{
    public int Value { get; set; }
    public string Source { get; set; }
    public string Color { get; set; }
    public bool Exploded { get; set; }
}
