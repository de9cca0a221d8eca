using System.IO;
using System.Linq;
using Omron.Alranor.Modules.Serial;
using Xunit;

namespace Serial.Tests
{
    /// <summary>
    /// The service's start and stop under mono-service, as its clients see them.
    /// </summary>
    public class ServiceStartStopTests
    {
        [Fact]
        public void StoppingTheServiceEndsItAndItsClientsAreToldItDoesNotRun()
        {
            using (var lab = new SerialServiceLab())
            {
                lab.Plug("COM7");
                lab.StartService();
                Assert.True(SerialServiceLab.Within(10000, () => new SerialService().GetAgents("Coupler", true).Length == 1), "no agent");
                Assert.True(lab.StopService(), "the service did not end");
                Assert.False(File.Exists(lab.LockFile));
                var error = Assert.Throws<SerialException>(() => new SerialService().GetError());
                Assert.Equal((uint)ServiceError.ServiceNotRunning, error.ErrorInfo.DetailCode);
            }
        }

        [Fact]
        public void AnAgentTheRestartedServiceNoLongerHasIsRefused()
        {
            using (var lab = new SerialServiceLab())
            {
                lab.Plug("COM7");
                lab.StartService();
                Assert.True(SerialServiceLab.Within(10000, () => new SerialService().GetAgents("Coupler", true).Length == 1), "no agent");
                using (SerialAgent agent = new SerialService().GetAgents("Coupler", true).Single())
                {
                    Assert.True(lab.StopService(), "the service did not end");
                    lab.Unplug("COM7");
                    lab.StartService();
                    // The service's answer to a name it does not know: a fault, not a reply.
                    Assert.Equal((uint)ServiceError.Argument, Assert.Throws<SerialException>(() => agent.Open()).ErrorInfo.DetailCode);
                    Assert.Equal((uint)ServiceError.Argument, Assert.Throws<SerialException>(() => agent.Request(new RequestData { Buffer = new byte[] { 1 } }, 1000)).ErrorInfo.DetailCode);
                    Assert.Equal((uint)ServiceError.Argument, Assert.Throws<SerialException>(() => agent.Close()).ErrorInfo.DetailCode);
                }
                Assert.True(lab.StopService(), "the service did not end");
            }
        }

        [Fact]
        public void AnErrorOnStartIsKeptAndReturnedByGetError()
        {
            using (var lab = new SerialServiceLab())
            {
                // Run from a folder without SerialService/: the settings are missing.
                string empty = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(empty);
                lab.StartService(empty);
                ErrorInformation error = new SerialService().GetError();
                Assert.Equal((uint)SubCode.Service, error.SubCode);
                Assert.Equal((uint)ServiceError.SettingFileNotFound, error.DetailCode);
                Assert.True(lab.StopService(), "the service did not end");
            }
        }
    }
}
