/*
 * Tests that device identity comes from the registry and from a device list file named by the
 * OMRON_DEVICE_LIST environment variable. The first test writes registry values and checks that
 * Product reads them, and that it falls back to its default name. The second test points the
 * variable at a temporary list and checks filtering by device class.
 */
using Microsoft.Win32;
using Omron.Alranor.Modules.Device;
using Xunit;

namespace Tools.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void ProductIsReadFromDeviceParametersWithItsDefaultName()
        {
            // Both tests use the hardware id form USB\VID_xxxx&PID_xxxx\instance.
            const string hardwareKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_0590&PID_00AA\TOOLSTEST";
            // Product reads its values from the "Device Parameters" subkey under the hardware key,
            // so the values are written there.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(hardwareKey + @"\Device Parameters"))
            {
                key.SetValue("Product", "NX1P2");
                key.SetValue("SerialNumber", "1234");
            }
            var product = new Product(hardwareKey, "NX");
            Assert.Equal("NX1P2", product.Name);
            Assert.Equal("1234", product.Number);
            // No key exists at this path, so Product falls back to the default name it was given.
            Assert.Equal("NX", new Product(hardwareKey + "X", "NX").Name);
            Assert.Equal("OMRON USB AbstractControl", SerialDeviceManager.ToName(hardwareKey));
        }

        [Fact]
        public void AllHardwareListsOnlyTheDevicesOfTheClassAsked()
        {
            // Each line is pipe-separated. The first field is the device class and the third is
            // the name that IDevice.Name exposes.
            string list = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllLines(list, new[]
            {
                @"MODEM|USB\VID_0590&PID_0088\TOOLSTEST1|OMRON USB DirectLine||||usbser|present",
                @"Ports|USB\VID_0590&PID_00AA\TOOLSTEST2|OMRON USB AbstractControl||||usbser|present",
            });
            // The old value is kept so the finally block can restore it. If it was null, setting
            // null removes the variable again.
            string before = System.Environment.GetEnvironmentVariable("OMRON_DEVICE_LIST");
            System.Environment.SetEnvironmentVariable("OMRON_DEVICE_LIST", list);
            try
            {
                IDevice modem = Assert.Single(DeviceManager.GetAllDevices("MODEM", Scope.AllHardware));
                Assert.Equal("OMRON USB DirectLine", modem.Name);
                // The name belongs to the Ports line, not to a MODEM device, so this class and
                // name pair is expected to return null rather than an empty list.
                Assert.Null(DeviceManager.GetDevices("MODEM", "OMRON USB AbstractControl", Scope.AllHardware));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("OMRON_DEVICE_LIST", before);
                System.IO.File.Delete(list);
            }
        }
    }
}
