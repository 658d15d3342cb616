/*
 * Tests EMPath.GetUniqueFilePath in a random temp folder that finally always deletes: a free name
 * comes back unchanged, and a taken one gets the next free "(n)" before the extension.
 */
using System.IO;
using Ralbevel.ApplicationUtils;
using Xunit;

namespace SyreFen.Tests
{
    public class EMPathTests
    {
        [Fact]
        public void GetUniqueFilePath_CountsPastExistingNumberedFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "name.ext");
                Assert.Equal(file, EMPath.GetUniqueFilePath(file));

                File.WriteAllText(file, "");
                // Only name.ext exists, so the first numbered candidate is free.
                Assert.Equal(Path.Combine(dir, "name(1).ext"), EMPath.GetUniqueFilePath(file));

                File.WriteAllText(Path.Combine(dir, "name(1).ext"), "");
                Assert.Equal(Path.Combine(dir, "name(2).ext"), EMPath.GetUniqueFilePath(file));
                // A name that already carries a number is counted on from its base, giving
                // name(2).ext rather than name(1)(1).ext.
                Assert.Equal(Path.Combine(dir, "name(2).ext"), EMPath.GetUniqueFilePath(Path.Combine(dir, "name(1).ext")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
