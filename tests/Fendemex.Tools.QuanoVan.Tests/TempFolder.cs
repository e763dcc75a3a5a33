/*
 * Gives each test a new empty folder under the system temp path as its current folder, then
 * restores the previous folder and deletes the new one, contents included, on Dispose.
 */
using System;
using System.IO;

namespace Fendemex.Tools.QuanoVan.Tests
{
    /// <summary>A new empty folder that is the current folder until disposed.</summary>
    public sealed class TempFolder : IDisposable
    {
        /// <summary>
        /// Captured at construction so Dispose can return to it.
        /// </summary>
        private readonly string _previous = Directory.GetCurrentDirectory();

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
            Directory.SetCurrentDirectory(Path);
        }

        public void Dispose()
        {
            // The previous folder is restored before the delete, so the folder being removed is no
            // longer current.
            Directory.SetCurrentDirectory(_previous);
            Directory.Delete(Path, true);
        }
    }
}
