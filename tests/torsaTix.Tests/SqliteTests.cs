/*
 * Checks SqliteData against a fresh temporary directory. A first save returns 1, a repeat with the
 * same SN returns -1, and an update persists. A second SqliteData on that directory then reads the
 * row back from nebula.sqlite.
 */
using System.IO;
using System.Threading.Tasks;
using torsaTix.Sqlite;
using Xunit;

namespace torsaTix.Tests
{
    public class SqliteTests
    {
        [Fact]
        public async Task SqliteData_StoresDeviceOnceAndLoadsItBackFromFile()
        {
            var dir = Directory.CreateTempSubdirectory("torsaTix").FullName;
            var db = new SqliteData(dir);
            var device = new LevelDeviceInfoEntity { SN = "SN: 42", ProductId = 50661, DeviceName = "tank 1", InstallationHeight = 2.5 };

            Assert.Equal(1, await db.SaveIfNotExistAsync(device));
            // This entity shares only SN and ProductId with the first one. The later "tank 1"
            // assert shows it did not replace the stored row.
            Assert.Equal(-1, await db.SaveIfNotExistAsync(new LevelDeviceInfoEntity { SN = "SN: 42", ProductId = 50661 }));
            device.Location = "roof";
            await db.UpdateAsync(device);

            // A new instance on the same directory shows the values come from the file and not
            // from the first instance.
            var loaded = await new SqliteData(dir).LoadFirstAsync<LevelDeviceInfoEntity>(e => e.SN == "SN: 42");
            Assert.Equal("tank 1", loaded.DeviceName);
            Assert.Equal("roof", loaded.Location);
            Assert.Equal(2.5, loaded.InstallationHeight);
            Assert.Null(await db.LoadFirstAsync<LevelDeviceInfoEntity>(e => e.SN == "other"));
            Assert.True(File.Exists(Path.Combine(dir, "nebula.sqlite")));
        }
    }
}
