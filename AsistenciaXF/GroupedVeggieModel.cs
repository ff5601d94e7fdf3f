/*
 * A collection of VeggieModel items that also carries a long and a short display name.
 */
using System.Collections.ObjectModel;

public class GroupedVeggieModel: ObservableCollection<VeggieModel>
{
    public string LongName { get; set; }
    public string ShortName { get; set; }
}
