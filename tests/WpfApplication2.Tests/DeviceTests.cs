/*
 * Runs reads and writes through a Device on the serial line named by OWEN_PORT. The tests check
 * the values read back, the error text left on each parameter, 8-bit and 11-bit addresses, and the
 * Aply event.
 */
using System;
using Xunit;

namespace WpfApplication2.Tests
{
    /// <summary>
    /// The exchange through the stand-ins: run under stubs/serial-line.sh, which puts the line's
    /// end in OWEN_PORT and answers as the device at addresses 1 and 300.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Address 1 is the default. Address 300 needs the 11-bit address form, and any address
        /// other than 1 or 300 gets no answer.
        /// </summary>
        private static Device Open(int address = 1)
        {
            var device = new Device(null) { PortName = Environment.GetEnvironmentVariable("OWEN_PORT"), AddressDevice = address };
            device.OpenPort();
            return device;
        }

        [Fact]
        public void ReadsTheDeviceName()
        {
            var dev = ParameterTableTests.Find("dEv");
            // An old error is set first, so the test can see that a good read clears it.
            dev.Error = "старая ошибка";
            using (var device = Open())
            {
                Assert.True(device.ReadParameter(dev));
            }
            Assert.Equal("IND4", dev.Value);
            Assert.Null(dev.Error);
        }

        [Fact]
        public void ReadsTheDeviceNameAtAnElevenBitAddress()
        {
            var dev = ParameterTableTests.Find("dEv");
            using (var device = Open(300))
            {
                Assert.True(device.ReadParameter(dev));
            }
            Assert.Equal("IND4", dev.Value);
        }

        [Theory]
        [InlineData("Addr", "300")]
        [InlineData("bPS", "4")]
        [InlineData("Lo.Li", "-1,5")]
        [InlineData("StrG", "Тест")]
        [InlineData("Prt.1", "8000003F")]
        public void WrittenValueReadsBack(string name, string value)
        {
            var parameter = ParameterTableTests.Find(name);
            // Value is cleared between the write and the read, so the final check depends only on
            // what the read brought back.
            parameter.Value = value;
            using (var device = Open())
            {
                Assert.True(device.WriteParameter(parameter));
                parameter.Value = null;
                Assert.True(device.ReadParameter(parameter));
            }
            Assert.Equal(value, parameter.Value);
        }

        [Fact]
        public void StringsGoReversedAndNumbersHighByteFirst()
        {
            // Three values are written under made-up names and then read back under the same names
            // as four raw bytes, which shows the layout on the line: the text in reversed byte
            // order, 1.5 as its IEEE 754 single 3FC00000, and 300 as 0x012C, with the high byte
            // first.
            var text = new Parameter("tExt", typeof(string), null, null, TypeToDestination.Worker) { Value = "Ab1" };
            var number = new Parameter("nUm", typeof(float), null, null, TypeToDestination.Worker) { Value = "1,5" };
            var word = new Parameter("wOrd", typeof(ushort), null, null, TypeToDestination.Worker) { Value = "300" };
            var rawText = new Parameter("tExt", typeof(TypeChar4), null, null, TypeToDestination.Worker);
            var rawNumber = new Parameter("nUm", typeof(TypeChar4), null, null, TypeToDestination.Worker);
            var rawWord = new Parameter("wOrd", typeof(TypeChar4), null, null, TypeToDestination.Worker);
            using (var device = Open())
            {
                Assert.True(device.WriteParameter(text));
                Assert.True(device.WriteParameter(number));
                Assert.True(device.WriteParameter(word));
                Assert.True(device.ReadParameter(rawText));
                Assert.True(device.ReadParameter(rawNumber));
                Assert.True(device.ReadParameter(rawWord));
                text.Value = null;
                Assert.True(device.ReadParameter(text));
            }
            Assert.Equal("00316241", rawText.Value);
            Assert.Equal("3FC00000", rawNumber.Value);
            Assert.Equal("0000012C", rawWord.Value);
            Assert.Equal("Ab1", text.Value);
        }

        [Fact]
        public void AnotherAddressGetsNoAnswer()
        {
            var dev = ParameterTableTests.Find("dEv");
            // No device answers at address 2, so the read fails, the no-answer resource text
            // becomes the error, and Value stays null.
            using (var device = Open(2))
            {
                Assert.False(device.ReadParameter(dev));
            }
            Assert.Equal(Properties.Resources.ErrorNoAnswer, dev.Error);
            Assert.Null(dev.Value);
        }

        [Fact]
        public void UnknownParameterGetsTheDeviceError()
        {
            // unKn is not stored on the device, which answers with the error hash and code 0x28,
            // and the parameter's error text carries that code.
            var unknown = new Parameter("unKn", typeof(ushort), null, null, TypeToDestination.Worker);
            using (var device = Open())
            {
                Assert.False(device.ReadParameter(unknown));
            }
            Assert.Equal("Прибор сообщил об ошибке 0x28", unknown.Error);
        }

        [Fact]
        public void WritingAplyRaisesAplyWrited()
        {
            int raised = 0;
            using (var device = Open())
            {
                device.AplyWrited += (sender, e) => raised++;
                Assert.True(device.WriteParameter(ParameterTableTests.Find("Addr")));
                // Writing Addr must not raise AplyWrited; only the write of Aply raises it, and it
                // does so once.
                Assert.Equal(0, raised);
                Assert.True(device.WriteParameter(ParameterTableTests.Find("Aply")));
            }
            Assert.Equal(1, raised);
        }

        [Fact]
        public void PortThatDoesNotExistThrowsInvalidOperation()
        {
            var device = new Device(null) { PortName = "/dev/no-such-port" };
            Assert.Throws<InvalidOperationException>(() => device.OpenPort());
        }
    }
}
