/*
 * Checks that the factory hands nxr URIs to NxrConnection and keeps the URI as BaseAddress. Only
 * protocol=toolbus is accepted: another protocol or a port parameter throws ArgumentException, and
 * a non-nxr scheme throws FormatException. RequestTo is not supported, and Request before Connect
 * fails with the message asserted.
 */
using System;
using Omron.Alranor.Modules.Messaging;
using Xunit;

namespace Messaging.Tests
{
    public class NxrTests
    {
        [Fact]
        public void FactoryHandsNxrUrisToTheNxrConnectionAndRejectsOthersAsTheCodeDoes()
        {
            IConnection connection = ConnectionFactory.CreateInstance("nxr://0/;protocol=toolbus");
            Assert.IsType<NxrConnection>(connection);
            Assert.Equal("nxr://0/;protocol=toolbus", connection.BaseAddress);
            Assert.Throws<ArgumentException>(() => ConnectionFactory.CreateInstance("nxr://0/;protocol=fins"));
            Assert.Throws<ArgumentException>(() => new NxrConnection("nxr://0/;protocol=toolbus;port=COM1"));
            Assert.Throws<FormatException>(() => new NxrConnection("http://127.0.0.1/"));
            Assert.Throws<NotSupportedException>(() => connection.RequestTo("x", new byte[1]));
            Assert.Equal("Port does not closed.",
                Assert.Throws<InvalidOperationException>(() => connection.Request(new byte[1])).Message);
        }
    }
}
