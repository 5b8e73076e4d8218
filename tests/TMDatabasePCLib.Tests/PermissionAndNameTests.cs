/*
 * xUnit tests for two static helpers that need no database. One is DatabasePCUtils.IsPermission,
 * which compares permission bytes with a uint or with another byte array. The other is the
 * DatabaseConstants mapping between import or export file names and table names.
 */
using System;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class PermissionAndNameTests
    {
        [Fact]
        public void PermissionBytesCompareWithAMask()
        {
            // The asserts fit reading the bytes low byte first: 0x01, 0x02 gives 1 + 2 × 256 =
            // 513, which matches 513 but not 1.
            Assert.True(DatabasePCUtils.IsPermission(new byte[] { 0x01, 0x02 }, 513u));
            Assert.False(DatabasePCUtils.IsPermission(new byte[] { 0x01, 0x02 }, 1u));
            // only the first four bytes count
            Assert.True(DatabasePCUtils.IsPermission(new byte[] { 1, 0, 0, 0, 255, 255 }, 1u));
            Assert.False(DatabasePCUtils.IsPermission(null, 0u));
            // An empty array throws rather than returning false as null does.
            Assert.Throws<IndexOutOfRangeException>(() => DatabasePCUtils.IsPermission(new byte[0], 0u));
        }

        [Fact]
        public void PermissionByteArraysIgnoreZeroPadding()
        {
            // Trailing zero bytes are ignored on either side, but a nonzero extra byte or a
            // different value is not; two empty arrays match, and null on either side never does.
            Assert.True(DatabasePCUtils.IsPermission(new byte[] { 5 }, new byte[] { 5, 0, 0 }));
            Assert.True(DatabasePCUtils.IsPermission(new byte[] { 5, 0, 0 }, new byte[] { 5 }));
            Assert.False(DatabasePCUtils.IsPermission(new byte[] { 5 }, new byte[] { 5, 1 }));
            Assert.False(DatabasePCUtils.IsPermission(new byte[] { 5, 1 }, new byte[] { 5 }));
            Assert.False(DatabasePCUtils.IsPermission(new byte[] { 5 }, new byte[] { 4 }));
            Assert.True(DatabasePCUtils.IsPermission(new byte[0], new byte[0]));
            Assert.False(DatabasePCUtils.IsPermission(null, new byte[] { 5 }));
            Assert.False(DatabasePCUtils.IsPermission(new byte[] { 5 }, null));
        }

        [Fact]
        public void FileNamesMapToTableNames()
        {
            // The import mapping drops any folder and the .data extension and adds the t prefix;
            // the export mapping reverses it.
            Assert.Equal("tAssignedMedia", DatabaseConstants.TablenameFromImportFilename("AssignedMedia.data"));
            Assert.Equal("tStaffInfoData", DatabaseConstants.TablenameFromImportFilename("/sync/in/StaffInfoData.data"));
            Assert.Equal("Bookings.data", DatabaseConstants.TablenameToExportFilename("tBookings"));
        }

        [Fact]
        public void UnknownNamesMapToNull()
        {
            // tSettings is a table, but not one that is imported
            Assert.Null(DatabaseConstants.TablenameFromImportFilename("Settings.data"));
            // Export expects the t-prefixed table name, so the bare name maps to null.
            Assert.Null(DatabaseConstants.TablenameToExportFilename("Bookings"));
        }
    }
}
