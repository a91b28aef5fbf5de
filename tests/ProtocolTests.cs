/*
 * These tests check the SSI scanner protocol, the RF521 card reader protocol and the LTE control
 * port. Pure frame tests build and parse byte arrays directly. Device tests put a Pty pair between
 * the device class and the test. The test then writes frames as the scanner would and reads back
 * the ACK or NAK the device sends, then polls the settings for the result.
 */
using System.Linq;
using System.Text;
using PelleBex;
using RF521;
using TaldaDor.Common.Devices;
using TaldaDor.SSI;
using Xunit;

namespace TaldaDor.Tests
{
    /// <summary>
    /// The SSI and RF521 protocols and the LTE control port.
    /// </summary>
    public class ProtocolTests
    {
        /// <summary>
        /// An SSI frame from the scanner: length, opcode, source, status, body, 16-bit checksum.
        /// </summary>
        private static byte[] SsiFrame(byte opcode, byte status, byte[] body)
        {
            // The length byte counts the four header bytes plus the body, not the two checksum
            // bytes, so a whole frame is length + 2 bytes long.
            var bytes = new byte[] { (byte)(body.Length + 4), opcode, 0x00, status }.Concat(body).ToList();
            // The checksum is the two's complement of the byte sum, kept to 16 bits. For the ACK
            // 04 D0 00 00 the sum is 0xD4, so -0xD4 & 0xFFFF is 0xFF2C, written high byte first.
            int sum = (-bytes.Sum(b => b)) & 0xFFFF;
            bytes.Add((byte)(sum >> 8));
            bytes.Add((byte)sum);
            return bytes.ToArray();
        }

        [Fact]
        public void SsiFramesCarryTheirChecksumAndParse()
        {
            Assert.Equal(new byte[] { 0x04, 0xD0, 0x00, 0x00, 0xFF, 0x2C }, new SSIMessage_CMD_ACK().GetMessage());
            // Worked check: 07+C6+00+00+00+9F+01 sums to 0x16D, whose 16-bit negation is 0xFE93.
            Assert.Equal(new byte[] { 0x07, 0xC6, 0x00, 0x00, 0x00, 0x9F, 0x01, 0xFE, 0x93 }, new SSIMessage_PARAM_SEND(new byte[] { 0x9F, 0x01 }).GetMessage());

            // The first body byte is the barcode type and the rest is the decoded text. Status
            // 0x02 is asserted below to read as a continuation.
            var frame = SsiFrame(0xF3, 0x02, new byte[] { 0x16 }.Concat(Encoding.ASCII.GetBytes("ABC")).ToArray());
            var decode = (SSIMessage_DECODE_DATA)SSIMessage.Create(frame);
            Assert.False(decode.IsCorrupt);
            Assert.Equal("ABC", decode.Message);
            Assert.Equal(BarcodeType.Bookland, decode.BarcodeType);
            Assert.True(decode.Continuation);
            Assert.Equal(SSIMessageSource.Device, decode.Source);

            frame[frame.Length - 1]++;
            // A checksum mismatch still yields a message, flagged IsCorrupt, rather than null.
            Assert.True(SSIMessage.Create(frame).IsCorrupt);
            // This frame lacks its last checksum byte, so it is shorter than length + 2 and no
            // message is made.
            Assert.Null(SSIMessage.Create(new byte[] { 0x04, 0xD0, 0x00, 0x00, 0xFF }));
            // A frame with the PARAM_SEND opcode and an empty body is not parsed into a message.
            Assert.Null(SSIMessage.Create(SsiFrame(0xC6, 0x00, new byte[0])));
        }

        [Fact]
        public void SsiReaderJoinsContinuedPacketsAndNaksBadOnes()
        {
            using (var pty = new Pty(63))
            {
                var reader = new SSIReaderDevice("SSI", new SSIReaderSettings { Port = pty.Port });
                reader.Init();
                try
                {
                    Assert.Equal(DeviceState.Run, reader.State);
                    var ack = new SSIMessage_CMD_ACK().GetMessage();
                    // A packet with continuation status is acknowledged, but it is held back:
                    // LineToSend stays null until the final packet arrives.
                    pty.Write(SsiFrame(0xF3, 0x02, new byte[] { 0x16, (byte)'A', (byte)'B', (byte)'C' }));
                    Assert.True(pty.ReadUntil(ack));
                    Assert.Null(reader._settings.LineToSend);
                    pty.Write(SsiFrame(0xF3, 0x00, new byte[] { 0x16, (byte)'D', (byte)'E', (byte)'F' }));
                    Assert.True(pty.ReadUntil(ack));
                    Assert.True(Rig.WaitFor(() => reader._settings.LineToSend == "ABCDEF"));

                    // Its checksum ends in 0x13, XOFF: a data byte, not flow control.
                    pty.Write(SsiFrame(0xF3, 0x00, new byte[] { 0x16, (byte)'K', (byte)'X', (byte)'9' }));
                    Assert.True(pty.ReadUntil(ack));
                    Assert.True(Rig.WaitFor(() => reader._settings.LineToSend == "KX9"));

                    // Retransmits of acknowledged packets (their ACK lost) are not joined or sent again.
                    foreach (var (status, text) in new[] { (0x02, "GH"), (0x03, "GH"), (0x00, "IJ") })
                    {
                        pty.Write(SsiFrame(0xF3, (byte)status, new byte[] { 0x16 }.Concat(Encoding.ASCII.GetBytes(text)).ToArray()));
                        Assert.True(pty.ReadUntil(ack));
                    }
                    // The retransmitted GH is acknowledged but not appended, so the joined line is
                    // GHIJ and not GHGHIJ.
                    Assert.True(Rig.WaitFor(() => reader._settings.LineToSend == "GHIJ"));
                    reader._settings.LineToSend = null;
                    // After LineToSend is cleared, a retransmit of the already-accepted IJ is
                    // acknowledged. The null check after the corrupt frame below also shows it was
                    // not sent again.
                    pty.Write(SsiFrame(0xF3, 0x01, new byte[] { 0x16, (byte)'I', (byte)'J' }));
                    Assert.True(pty.ReadUntil(ack));

                    var corrupt = SsiFrame(0xF3, 0x00, new byte[] { 0x16, (byte)'X' });
                    corrupt[corrupt.Length - 1]++;
                    pty.Write(corrupt);
                    // A frame with a bad checksum gets a NAK instead of an ACK and produces no
                    // line.
                    Assert.True(pty.ReadUntil(new SSIMessage_CMD_NAK().GetMessage()));
                    Assert.Null(reader._settings.LineToSend);
                    // The retransmit of a packet that got a NAK is taken.
                    pty.Write(SsiFrame(0xF3, 0x01, new byte[] { 0x16, (byte)'X' }));
                    Assert.True(pty.ReadUntil(ack));
                    Assert.True(Rig.WaitFor(() => reader._settings.LineToSend == "X"));
                }
                finally
                {
                    reader.Release();
                }
            }
        }

        [Fact]
        public void Rf521FramesAreBuiltAndParsed()
        {
            // A request frame carries 0x53 in its second byte where the device frames built by
            // ReaderTests.Frame carry 0x73. The checksum is the XOR of all prior bytes ORed with
            // 0x20: 01^53^30^31^41^31^02^03 is 0x22.
            Assert.Equal(new byte[] { 0x01, 0x53, 0x30, 0x31, 0x41, 0x31, 0x02, 0x03, 0x22 }, RF521Message.Create(RF521MessageType.ReadCardID).GetBytes());

            var card = (RF521Message_ReadCardID)RF521Message.Create(ReaderTests.Frame(0x4131, Encoding.ASCII.GetBytes("A12345678")));
            // The first body character is the card type and the remaining characters are the ID.
            Assert.Equal("12345678", card.ID);
            Assert.Equal('A', card.CardType);
            Assert.Equal(RF521PacketType.Device, card.PacketType);
            var broken = ReaderTests.Frame(0x4131, Encoding.ASCII.GetBytes("A1"));
            broken[broken.Length - 1] ^= 0x01;
            // Unlike SSI, an RF521 frame with a bad checksum gives null rather than a corrupt
            // message.
            Assert.Null(RF521Message.Create(broken));

            var version = (RF521Message_ReadVersion)RF521Message.Create(ReaderTests.Frame(0x4531, Encoding.ASCII.GetBytes("V2.03 RF521")));
            Assert.Equal(("V2.03", "RF521"), (version.Version, version.Model));
            // A version body without the model part parses but is marked corrupt.
            Assert.True(RF521Message.Create(ReaderTests.Frame(0x4531, Encoding.ASCII.GetBytes("V2.03"))).IsCorrupt);
            Assert.Equal("Y", ((RF521Message_Reset)RF521Message.Create(ReaderTests.Frame(0x4532, Encoding.ASCII.GetBytes("Y")))).Response);

            var parameters = (RF521Message_GetSystemParameters)RF521Message.Create(ReaderTests.Frame(0x4A32, Encoding.ASCII.GetBytes("00010302010210000000")));
            Assert.Equal(DataTransmissionFormats.NormalBinaryFormat, parameters.DataTransmissionFormat);
            Assert.Equal(UIDFormats.Reverse, parameters.UIDFormat);
            Assert.Equal(Sensitivity._212kbps, parameters.ISO1444ASensitivity);
            Assert.Equal(Sensitivity._424kbps, parameters.ISO1444BSensitivity);
            Assert.Equal(16, parameters.SendUIDDigitsForA0);
            Assert.True(RF521Message.Create(ReaderTests.Frame(0x4A32, Encoding.ASCII.GetBytes("0001"))).IsCorrupt);

            var set = (RF521Message_SetSystemParameters)RF521Message.Create(RF521MessageType.SetSystemParameters);
            set.DataTransmissionFormat = DataTransmissionFormats.ASCII;
            set.ISO1444ASensitivity = Sensitivity._848kbps;
            set.ISO1444BSensitivity = Sensitivity._424kbps;
            set.SendUIDDigitsForA0 = 20;
            // The body starts after the seven header bytes, so this takes the 14 body characters
            // that encode the parameters just set.
            Assert.Equal("01000102000010", Encoding.ASCII.GetString(set.GetBytes(), 7, 14));
        }

        [Fact]
        public void LteControlSendsALineToItsPort()
        {
            using (var pty = new Pty(64))
            {
                var lte = new LTEControl("LTE", new LTEControlSettings { Port = pty.Port });
                lte.Init();
                try
                {
                    Assert.Equal(DeviceState.Run, lte.State);
                    lte.SendLine("AT+CFUN=1");
                    // SendLine adds a newline to the text it writes to the port.
                    Assert.True(pty.ReadUntil(Encoding.ASCII.GetBytes("AT+CFUN=1\n")));
                }
                finally
                {
                    lte.Release();
                }
            }
        }
    }
}
