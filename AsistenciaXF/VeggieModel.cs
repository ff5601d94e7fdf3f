/// <summary>
/// A plain data item holding a name, a comment, an image reference and a yes/no flag.
/// </summary>
public class VeggieModel
{
    public string Name { get; set; }
    public string Comment { get; set; }
    public bool IsReallyAVeggie { get; set; }
    public string Image { get; set; }
}
