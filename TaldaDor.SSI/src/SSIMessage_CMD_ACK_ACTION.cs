namespace TaldaDor.SSI
{
    /// <summary>
    /// Sets the feedback for a scan. The body order is Beep, PagerMotor, Led, LedOnDuration.
    /// </summary>
    public class SSIMessage_CMD_ACK_ACTION : SSIMessage
    {
        //<beep> : 1 : Conventional feedback beeper when the button is pressed and released
        //<pager motor> : 1 : Vibration feedback of motor OFF (0) or ON (1).
        public byte PagerMotor { get; set; }
        //<LED> : 1 : Conventional LED feedback when button is pressed and released
        //        OFF (0) or GREEN (1).
        public byte Beep { get; set; } = 0xFF;
        //<LED on> : 1 : Conventional LED feedback ON time in increments of 10ms.
        public byte Led { get; set; } = 0x01;
        /// <summary>
        /// Given in 10 ms steps, so 0x20 is 320 ms.
        /// </summary>
        public byte LedOnDuration { get; set; } = 0x20;
        public SSIMessage_CMD_ACK_ACTION() : base(SSIMessageType.CMD_ACK_ACTION)
        {
        }

        /// <summary>
        /// The type argument is ignored; the frame is always parsed as CMD_ACK_ACTION.
        /// </summary>
        public SSIMessage_CMD_ACK_ACTION(byte[] data, SSIMessageType type) : base(data, SSIMessageType.CMD_ACK_ACTION)
        {

        }
        protected override byte[] CreateMessageBody()
        {
            return new byte[] { Beep, PagerMotor, Led, LedOnDuration };
        }

        internal override SSIMessage GetResponse()
        {
            return null;
        }
    }
}
