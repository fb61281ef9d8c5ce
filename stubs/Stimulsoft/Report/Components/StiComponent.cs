// Stand-in for the Stimulsoft report renderer, which no registry serves: only the members this project calls.
namespace Stimulsoft.Report.Components;

/// <summary>A component read from the loaded layout.</summary>
public class StiComponent
{
    internal string Name { get; set; } = string.Empty;
}

/// <summary>A rich-text component; DataColumn is its binding as written in the layout ("Source.Column").</summary>
public class StiRichText : StiComponent
{
    public string DataColumn { get; set; } = string.Empty;
    public bool GrowToHeight { get; set; }
    public bool Wysiwyg { get; set; }
}
