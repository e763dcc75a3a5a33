using System;

namespace Fendemex.Tools.QuanoVan
{
    /// <summary>
    /// Writes the unified format to output files based on the given path.
    /// </summary>
    public interface IGenerator
    {
        event Action<string> ProgressMessage;
        event Action<string> LoggingMessage;
        void Generate(string fileName);
    }
}
