using System;

namespace Fendemex.Tools.QuanoVan
{
    /// <summary>
    /// Reads one plan sheet of a FloriPlan version into the unified format.
    /// </summary>
    public interface IParser
    {
        string[,] SheetData { get; set; }
        string InputFileName { get; set; }
        event Action<string> ProgressMessage;
        event Action<string> LoggingMessage;
        UnifiedFloriFormat Parse();
    }
}
