namespace Chat.Core.Client
{
    /// <summary>
    /// The network figures of an incoming stream, from the totals its statistics report
    /// (time stamps in milliseconds): bits per second and the share of packets lost since the
    /// report before.
    /// </summary>
    public class OpentokNetStat
    {
        long _packetsLost;
        long _packetsReceived;
        long _bytesReceived;
        double _timeStamp = double.NaN;

        public double Bitrate { get; private set; } = double.NaN;
        public double PacketLossRatio { get; private set; } = double.NaN;

        /// <summary>The new bitrate; NaN for the first report or one that is not later.</summary>
        public double UpdateBitrate(long packetsLost, long packetsReceived, long bytesReceived, double timeStamp)
        {
            var seconds = (timeStamp - _timeStamp) / 1000;
            var lost = packetsLost - _packetsLost;
            var packets = lost + packetsReceived - _packetsReceived;
            var bytes = bytesReceived - _bytesReceived;

            _packetsLost = packetsLost;
            _packetsReceived = packetsReceived;
            _bytesReceived = bytesReceived;
            _timeStamp = timeStamp;

            if (!(seconds > 0))
                return double.NaN;

            Bitrate = bytes * 8 / seconds;
            PacketLossRatio = packets > 0 ? (double)lost / packets : 0;
            return Bitrate;
        }

        public override string ToString()
        {
            return string.Format("{0:0.0} kbit/s, {1:0.0} % lost", Bitrate / 1000, PacketLossRatio * 100);
        }
    }
}
