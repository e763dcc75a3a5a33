using System;
using System.IO;


namespace Fendemex.Tools.QuanoVan
{
    public static class GeneratorFactory
    {
        ///
        /// Entscheidet auf Basis der Dateiendung, welcher Generator für die zu schreibende Datei am besten ist
        /// path ist der Zielpfad (mit Dateiname und Endung).
        ///
        /// UnifiedFloriFormat uff:
        /// Quelldaten in einheitlichem Strukturformat
        ///
        public static IGenerator GetGeneratorFor(string path, UnifiedFloriFormat uff)
        {
            // The match is case-sensitive, so ".XLSX" or a path with no extension falls through to
            // the exception.
            string ext = Path.GetExtension(path);
            switch (ext)
            {
                case ".xlsx":
                    return new PhoenixGenerator(uff);
            }

            // Every extension other than ".xlsx" ends here, so callers must expect this exception.
            throw new Exception($"Für den Dateityp {ext} konnte kein Generator ermittelt werden");
        }
    }
}
