/*
 * Checks that the DataManager singleton has loaded its function, tag, keyword and value data by
 * reading one known entry from each set.
 */
using ShaderlabVSPro.LanguageServices;
using Xunit;

namespace Shaderlab.Tests
{
    public class DataManagerTests
    {
        [Fact]
        public void DataFilesLoadFromTheExtensionFolder()
        {
            var data = DataManager.Instance;

            Assert.Equal("float dot(float3 a, float3 b)", data.Functions.Items["dot"].Synopsis[0]);
            Assert.Contains("Transparent", data.Intellisenses.Tags["Queue"].values.Keys);
            Assert.Contains("SV_Target", data.Keywords.Items["reg"]);
            Assert.Equal("float4", data.Values.Items["_Time"].type);
        }
    }
}
