// Example: map a network drive and a printer (as the default printer), remove both, then remove the drive
// once more, which was no longer mapped: Windows answers that with an error.
// Usage: WindowsResourcesExample [drive letter] [share] [printer]
using System;
using WindowsResources;

string drive = args.Length > 0 ? args[0] : "H";
string share = args.Length > 1 ? args[1] : @"\\fileserver\home$";
string printer = args.Length > 2 ? args[2] : @"\\printserver\Office";

NetworkDriveMapper.MapDrive(drive, share);
Console.WriteLine($"Mapped {drive}: to {share}");
winspool.MapPrinter(printer, true);
Console.WriteLine($"Connected {printer} as the default printer");
NetworkDriveMapper.DeleteDriveMapping(drive);
Console.WriteLine($"Removed {drive}:");
winspool.DeletePrinter(printer);
Console.WriteLine($"Removed {printer}");
try
{
	NetworkDriveMapper.DeleteDriveMapping(drive);
}
catch (Exception ex)
{
	Console.WriteLine($"Removing {drive}: again failed: {ex.Message}");
}
