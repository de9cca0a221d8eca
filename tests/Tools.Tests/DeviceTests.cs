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
            const string hardwareKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_0590&PID_00AA\TOOLSTEST";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(hardwareKey + @"\Device Parameters"))
            {
                key.SetValue("Product", "NX1P2");
                key.SetValue("SerialNumber", "1234");
            }
            var product = new Product(hardwareKey, "NX");
            Assert.Equal("NX1P2", product.Name);
            Assert.Equal("1234", product.Number);
            Assert.Equal("NX", new Product(hardwareKey + "X", "NX").Name);
            Assert.Equal("OMRON USB AbstractControl", SerialDeviceManager.ToName(hardwareKey));
        }
    }
}
