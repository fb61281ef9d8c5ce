// Stand-in for the Stimulsoft report renderer, which no registry serves: only the members this project calls.
namespace Stimulsoft.Report.Dictionary;

public enum StiDataSourceSynchronizationMode
{
    Default
}

/// <summary>
/// The report's dictionary: Databases lists the connections saved in the loaded layout (the stand-in never
/// opens them; its data comes only from RegData).
/// </summary>
public class StiDictionary
{
    public List<string> Databases { get; } = new();

    internal StiDataSourceSynchronizationMode? SynchronizationMode { get; private set; }

    /// <summary>
    /// The stand-in takes its data sources from the data registered on the report when it renders, so
    /// there is nothing to merge here; the mode is kept for that render.
    /// </summary>
    public void Synchronize(StiDataSourceSynchronizationMode mode)
    {
        SynchronizationMode = mode;
    }
}
