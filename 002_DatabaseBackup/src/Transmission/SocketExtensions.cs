using System.Net.Sockets;

namespace DatabaseBackup.Transmission {

    internal static class SocketExtensions {
          const int BytesPerLong = 4; // 32 / 8
        const int BitsPerByte = 8;
        /// <summary>
        /// Returns false instead of throwing when the socket rejects the option, so callers must
        /// check the result. A zero time or interval switches keep-alive off.
        /// </summary>
        public static bool SetKeepAlive(this Socket socket, uint time, uint interval) {
            try {
                uint[] vs = {
                    (uint) (time == 0 || interval == 0? 0 : 1),
                    time,
                    interval
                };
                // Three 32-bit values, each written low byte first: time = 5000 becomes 0x88,
                // 0x13, 0x00, 0x00.
                var inArray = new byte[3 * BytesPerLong];
                for (var i = 0; i < vs.Length; i++) {
                    inArray[i * BytesPerLong + 3] = (byte) (vs[i] >> 3 * BitsPerByte);
                    inArray[i * BytesPerLong + 2] = (byte) (vs[i] >> 2 * BitsPerByte);
                    inArray[i * BytesPerLong + 1] = (byte) (vs[i] >> 1 * BitsPerByte);
                    inArray[i * BytesPerLong + 0] = (byte) (vs[i] >> 0 * BitsPerByte);
                }

                // The output buffer is not read; IOControl is given one only to satisfy the call.
                var optionOutValue = System.BitConverter.GetBytes(0);
                socket.IOControl(
                    IOControlCode.KeepAliveValues,
                    inArray,
                    optionOutValue
                    );
            }
            catch (System.Exception) {
                return false;
            }
            return true;
        }
    }
}
