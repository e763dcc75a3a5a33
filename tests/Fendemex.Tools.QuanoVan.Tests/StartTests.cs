using System.Collections.Generic;
using System.IO;
using Fendemex.Tools.QuanoVan.PagerObjects;
using Xunit;

// The program keeps its settings and pager types in static state and works in the current folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fendemex.Tools.QuanoVan.Tests
{
    public class StartTests
    {
        [Fact]
        public void ConverterInEmptyFolderWritesDefaultSettingsAndRegistersPagerTypes()
        {
            using (var folder = new TempFolder())
            {
                PagerType.RegisterPagerTypes(new List<PagerType>());

                new Converter();

                Assert.True(File.Exists(Path.Combine(folder.Path, Settings.SettingsFileName)));
                Assert.Equal("DE900", PagerType.PagerTypeFromPublicName("DE900").InternalType);
            }
        }
    }
}
