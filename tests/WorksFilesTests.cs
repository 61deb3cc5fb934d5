/*
 * Checks that WorksFiles reads Intel HEX files and writes a DataTable back to one, using temporary
 * files. Data is read as 16-byte rows by address, and bytes that no record wrote read 0xFF. The
 * tests size each reader with a row count and a row width, and addresses past that size give null.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace LANDARA.Tests
{
    public class WorksFilesTests
    {
        static string Write(params string[] records)
        {
            string path = Path.GetTempFileName();
            // Each record ends with CRLF, the last one included.
            File.WriteAllText(path, string.Join("\r\n", records) + "\r\n");
            return path;
        }

        [Fact]
        public void LoadsDataAndExtendedSegmentRecords()
        {
            var hex = new WorksFiles(0x1100, 16);
            // Each record's last byte makes its bytes sum to zero: 04+00+00+00+01+02+03+04 = 0x0E,
            // and 0x100 − 0x0E = 0xF2. The type 02 record sets segment 0x1000, so the record at
            // 0x0004 after it lands at 0x1000 × 16 + 4 = 0x10004.
            hex.NameFile = Write(":0400000001020304F2", ":02001200AABB87", ":020000021000EC", ":03000400C0FFEE4C", ":00000001FF");
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF }, hex.Data(0)[..5]);
            // The record at 0x12 fills the third and fourth bytes of row 0x10, and the gap reads
            // 0xFF.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xAA, 0xBB, 0xFF }, hex.Data(0x10)[..5]);
            Assert.Equal(new byte[] { 0xC0, 0xFF, 0xEE }, hex.Data(0x10000)[4..7]);
            // 0x1100 rows of 16 end at 0x10FFF, so 0x11000 is past the end and gives null.
            Assert.Null(hex.Data(0x11000));
        }

        [Fact]
        public void BadChecksumStopsTheLoad()
        {
            var hex = new WorksFiles(16, 16);
            // The second record's checksum should be 0x89, since 02+00+10+00+AA+BB = 0x177, so it
            // is bad; loading stops there, and the valid record at 0x20 after it is never applied.
            hex.NameFile = Write(":0400000001020304F2", ":02001000AABB00", ":02002000AABB79", ":00000001FF");
            Assert.Equal(1, hex.Data(0)[0]);
            Assert.Equal(0xFF, hex.Data(0x10)[0]);
            Assert.Equal(0xFF, hex.Data(0x20)[0]);
        }

        [Fact]
        public void SavedTableLoadsBackToTheSameBytes()
        {
            var table = new DataTable();
            table.Columns.Add("address");
            for (int j = 0; j < 16; j++) table.Columns.Add(j.ToString("X"));
            var random = new Random(7);
            var bytes = new byte[0x30100];
            // Random bytes fill only the first 0x40 of each 64 KiB block, with 0xFF elsewhere; the
            // seed makes them repeatable, and the size runs past 0x30000 so addresses exceed 16
            // bits.
            for (int i = 0; i < bytes.Length; i++) bytes[i] = (i & 0xFFFF) < 0x40 ? (byte)random.Next(256) : (byte)0xFF;
            for (int row = 0; row < bytes.Length / 16; row++)
            {
                object[] cells = new object[17];
                // Five hex digits, since the addresses reach 0x300F0.
                cells[0] = (row * 16).ToString("X5");
                for (int j = 0; j < 16; j++) cells[j + 1] = bytes[row * 16 + j].ToString("X2");
                table.Rows.Add(cells);
            }
            var data = new DataSet();
            data.Tables.Add(table);
            string path = Path.GetTempFileName();

            Assert.True(new WorksFiles().SetData(data, 0, path));
            // The row at 0x100 is all 0xFF and must not appear as a 16-byte data record.
            Assert.DoesNotContain(":10010000FFFF", File.ReadAllText(path));
            // Sized to 0x3010 rows, so every row of the image can be asked for.
            var hex = new WorksFiles(bytes.Length / 16, 16);
            hex.NameFile = path;
            for (int row = 0; row < bytes.Length; row += 16)
                Assert.Equal(bytes[row..(row + 16)], hex.Data(row));
        }
    }
}
