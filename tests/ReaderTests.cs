/*
 * These end-to-end tests run a full service and client on a Rig, with a Pty as the serial device.
 * The barcode test writes raw scans and watches the client settings for processed codes. The RFID
 * test runs a thread that plays the RF521 reader: it answers version, parameter and card requests
 * until the reader reports a card and Once mode switches it off. The Frame helper is shared with
 * the protocol tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using TaldaDor.Common.Devices;
using TaldaDor.RF521;
using Xunit;

namespace TaldaDor.Tests
{
    /// <summary>
    /// Scans read on a serial port reach the client, which processes them.
    /// </summary>
    public class ReaderTests
    {
        [Fact]
        public void BarcodeReachesTheClientWithPrefixAndSuffixAndRepeatsAreSkipped()
        {
            using (var rig = new Rig())
            using (var pty = new Pty(61))
            {
                // Values written under this key before the service starts are loaded as the
                // barcode reader's settings.
                string key = @"TaldaDorService\BarcodeSettings";
                rig.SetSystemValue(key, "Port", pty.Port);
                rig.SetSystemValue(key, "InputReaderMode", "VirtualKeyboard");
                rig.SetSystemValue(key, "UsePrefix", "True");
                rig.SetSystemValue(key, "Prefix", "[");
                rig.SetSystemValue(key, "UseSuffix", "True");
                rig.SetSystemValue(key, "Suffix", "]");
                rig.SetSystemValue(key, "AntiRepeat", "True");
                var service = rig.StartService("BririDex");
                var hotPoint = service.WMIO.AllDevice[IODeviceType.HOT_POINT];
                hotPoint.Pressed = true;
                // The reader runs from the start until its handler first sees the switch off, so
                // the state is read only after the switch and the reader are both on.
                Assert.True(Rig.WaitFor(() => hotPoint.Enabled && service.BarcodeReader.Enabled && service.BarcodeReader.State == DeviceState.Run));
                var settings = rig.StartClient("BririDex").RootSettings.ServerSettings.BarcodeSettings;
                var processed = new List<string>();
                // The handler records each processed code, including its added prefix and suffix.
                settings.PropertyChanged += (s, e) => { if (e.PropertyName == "LastReadedCode") processed.Add(settings.LastReadedCode); };

                foreach (var scan in new[] { "ABC123", "ABC123", "XYZ" })
                {
                    pty.Write(Encoding.ASCII.GetBytes(scan));
                    // The pause keeps each scan separate, so the reader does not read two writes
                    // as one code.
                    Thread.Sleep(1500);
                }
                // The repeated ABC123 is dropped by AntiRepeat, so only two codes are expected.
                Assert.True(Rig.WaitFor(() => processed.Count == 2));
                // The short wait lets any late extra code arrive, so the exact-list check below
                // would catch it.
                Thread.Sleep(300);
                Assert.Equal(new[] { "[ABC123]", "[XYZ]" }, processed);
            }
        }

        /// <summary>
        /// A device frame of the RF521 reader.
        /// </summary>
        internal static byte[] Frame(int messageType, byte[] body)
        {
            // Layout: 0x01, the device packet byte 0x73, two address bytes, the message type high
            // then low, 0x02, the body, 0x03, and a checksum.
            var bytes = new List<byte> { 0x01, 0x73, 0x30, 0x31, (byte)(messageType >> 8), (byte)messageType, 0x02 };
            bytes.AddRange(body);
            bytes.Add(0x03);
            // The checksum is the XOR of every byte before it with 0x20 set, the same rule the
            // request frames follow.
            bytes.Add((byte)(bytes.Aggregate(0, (c, b) => c ^ b) | 0x20));
            return bytes.ToArray();
        }

        [Fact]
        public void CardIdReachesTheClientAndOnceModeSwitchesTheReaderOff()
        {
            using (var rig = new Rig())
            using (var pty = new Pty(62))
            {
                string key = @"TaldaDorService\RFIDSettings";
                rig.SetSystemValue(key, "Port", pty.Port);
                rig.SetSystemValue(key, "InputReaderMode", "VirtualKeyboard");
                rig.SetSystemValue(key, "RFMode", "Once");
                var service = rig.StartService("BririDex");
                var client = rig.StartClient("BririDex");
                // Filled on the device thread while the test reads it.
                var received = new System.Collections.Concurrent.ConcurrentQueue<int>();
                bool parametersRead = false;
                // The thread plays the reader hardware: it reads the requests the device sends and
                // writes back replies.
                var device = new Thread(() =>
                {
                    try
                    {
                        var frame = new List<byte>();
                        while (true)
                        {
                            frame.Add((byte)pty.Peer.ReadByte());
                            // A frame is complete when it has at least nine bytes (the seven
                            // header bytes, ETX and checksum for an empty body) and its
                            // next-to-last byte is ETX.
                            if (frame.Count < 9 || frame[frame.Count - 2] != 0x03)
                                continue;
                            // The message type sits in bytes 4 and 5, as laid out by Frame.
                            int type = (frame[4] << 8) | frame[5];
                            frame.Clear();
                            received.Enqueue(type);
                            if (type == 0x4531)
                                pty.Write(Frame(type, Encoding.ASCII.GetBytes("V2.03 RF521")));
                            if (type == 0x4A32)
                            {
                                pty.Write(Frame(type, Encoding.ASCII.GetBytes("02010101010108000000")));
                                parametersRead = true;
                            }
                            // A card ID is given only once after each parameter read, and only for
                            // the first 99 card requests, so the reader sees the card once per
                            // round.
                            if (type == 0x4131 && parametersRead && received.Count(t => t == 0x4131) < 100)
                            {
                                pty.Write(Frame(type, Encoding.ASCII.GetBytes("A12345678")));
                                parametersRead = false;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }) { IsBackground = true };
                device.Start();

                var settings = (RF521ReaderSettings)service.RootSettings.ServerSettings.RFIDSettings;
                // Filled on the loop thread while the test reads it.
                var versions = new System.Collections.Concurrent.ConcurrentQueue<string>();
                settings.PropertyChanged += (s, e) => { if (e.PropertyName == "Version") versions.Enqueue(settings.Version); };
                // Pressing the RFID switch on the client is what turns the reader on in the
                // service.
                client.RootSettings.ServerSettings.Devices.Single(d => d.Type == IODeviceType.RFID).Pressed = true;
                Assert.True(Rig.WaitFor(() => client.RootSettings.ServerSettings.RFIDSettings.LastReadedCode == "12345678"));
                // The reader clears its version when Once mode releases it.
                Assert.Contains("V2.03", versions);
                Assert.Equal(DataTransmissionFormats.ProsoftFormat, settings.DataTransmissionFormat);
                // The reader sent at least one frame of type 0x4A33 during its run.
                Assert.Contains(0x4A33, received);
                // In Once mode, reading a card turns off both the RFID switch and the reader.
                Assert.True(Rig.WaitFor(() => !service.WMIO.AllDevice[IODeviceType.RFID].Enabled && !service.RFIDReader.Enabled));
            }
        }
    }
}
