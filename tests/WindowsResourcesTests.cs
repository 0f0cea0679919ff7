/*
 * These tests map a network drive and a printer, remove each once, and then check that a second
 * removal throws an Exception carrying the matching Win32 error message.
 */
using System.ComponentModel;
using WindowsResources;
using Xunit;

namespace EnterpriseApplications.Tests
{
    // Off Windows, mpr.dll and winspool.drv are the stand-in from stubs/WindowsDlls, copied beside this assembly.
    public class WindowsResourcesTests
    {
        [Fact]
        public void MappedDriveCanBeRemovedOnceAndAnUnmappedDriveReportsNotConnected()
        {
            NetworkDriveMapper.MapDrive("Q", @"\\fileserver\home$\u1", @"dom\u1", "pw");
            NetworkDriveMapper.DeleteDriveMapping("Q");

            // The mapping is already gone, so this second removal has to fail.
            var ex = Assert.Throws<Exception>(() => NetworkDriveMapper.DeleteDriveMapping("Q"));
            Assert.Equal(new Win32Exception(2250).Message, ex.Message); // ERROR_NOT_CONNECTED
        }

        [Fact]
        public void ConnectedPrinterCanBeRemovedOnceAndAnUnknownPrinterReportsInvalidName()
        {
            winspool.MapPrinter(@"\\printserver\Office", true);
            winspool.DeletePrinter(@"\\printserver\Office");

            // Like the drive test, the repeated delete must fail with a plain Exception.
            var ex = Assert.Throws<Exception>(() => winspool.DeletePrinter(@"\\printserver\Office"));
            Assert.Equal(new Win32Exception(1801).Message, ex.Message); // ERROR_INVALID_PRINTER_NAME
        }
    }
}
