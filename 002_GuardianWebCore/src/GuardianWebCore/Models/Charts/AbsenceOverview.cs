/*
 * Holds four integer counts: Present, Illiegal, Legal and Late.
 */
namespace GuardianWebCore.Models.Charts;


public class AbsenceOverview
{
    public int Present { get; set; }
    public int Illiegal { get; set; }
    public int Legal { get; set; }
    public int Late { get; set; }
}
