/*
 * Reads lines of an index stream by byte position, forwards or backwards, and searches those lines
 * by timestamp. ReadAnyLine reads forward with ReadNextBytes to the end of the line and backward
 * with ReadPreBytes to its start. It leaves the line's start in PreLinePosition and the next
 * line's start in NextLinePosition, from which ReadNextLine and ReadPreLine continue. Every read
 * goes through ReadBuffer, which refills the shared _byteBuffer and _byteLen, so one instance
 * cannot serve overlapping calls. Both CR and LF count as line breaks. FindTimeDir probes lines
 * with ReadAnyLine to home in on the line whose first field is closest to a given time.
 */
using System;
using System.Text;
using System.IO;

namespace DatabaseBackup.Utilities
{
    public class FileIndexUtil : IDisposable
    {
        
        private int _byteLen; //从字节数组里读取的有效长度
        private Stream _stream;
        private Encoding _encoding;
        private long _position;//读取的起始位置
        private long _pos;
        private byte[] _dataBuffer;//存储读取的数据
        private byte[] _byteBuffer = null;//每次读取文件的放到_byte缓存中
        private int _bufferSize = 1024;//缓冲区大小
        /// <summary>
        /// -1 means no line break has been found in the current chunk; it is set to -1 again after
        /// each find.
        /// </summary>
        private int _bytePos = -1;//换行符在缓冲区中的位置
        private long _nextLinePosition = 0;//下一行的起始位置
        private long _preLinePosition = 0;//当前行的起始位置

        /// <summary>
        /// 读取的位置
        /// </summary>
        public  long PreLinePosition
        {
            get { return _preLinePosition; }
            set { _preLinePosition = value; }
        }

        /// <summary>
        /// Public setters let a caller move the cursor before calling ReadNextLine or ReadPreLine.
        /// </summary>
        public  long NextLinePosition
        {
            get { return _nextLinePosition; }
            set { _nextLinePosition = value; }
        }

        /// <summary>
        /// Counts the probes made by FindTimeDir; it starts at 2 for the first and last line reads
        /// and is not reset between calls.
        /// </summary>
        public double FindTimes = 2d;
      

        #region///构造函数
        /// <summary>
        /// 声明文件读取操作对象，并制定缓存区的大小
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="encoding"></param>
        /// <param name="bufferSize"></param>
        public FileIndexUtil(Stream stream, Encoding encoding, int bufferSize)
        {
            // The range 2..1024 bounds each chunk, and ReadBuffer sizes every buffer to this
            // value.
            if (bufferSize < 2 || bufferSize > 1024)
            {
                ArgumentException ex = new ArgumentException("设置的参数超出了范围", "bufferSize");
                throw ex;
            }
            _bufferSize = bufferSize;
            _stream = stream;
            _encoding = encoding;
        }
        /// <summary>
        /// 声明文件读取操作对象的构造方法，默认情况下 设置的编码为gbk,缓冲区大小为256
        /// </summary>
        /// <param name="stream"></param>
        public FileIndexUtil(Stream stream)
            : this(stream, Encoding.GetEncoding("gbk"), 256)
        {
        }
        #endregion


        /// <summary>
        /// 结束读取，会自动关闭读取的stream
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// 将数据追加到目标数组后面
        /// </summary>
        /// <param name="source">源数组</param>
        /// <param name="sourceIndex">要发送的数据在源数组中的起始索引</param>
        /// <param name="dest">目标数组</param>
        /// <param name="count">需要的数据长度</param>
        public byte[] Append(byte[] source, int sourceIndex, byte[] dest, int count)
        {
            // Example: dest {1,2}, source {7,8,9}, sourceIndex 1 and count 2 give {1,2,8,9}; both
            // inputs stay unchanged.
            int resultLength = dest.Length + count;
            byte[] resultByte = new byte[resultLength];
            Array.Copy(dest, resultByte, dest.Length);
            Array.Copy(source, sourceIndex, resultByte, dest.Length, count);
            return resultByte;
        }

        /// <summary>
        /// 将数据插入到目标数组前面
        /// </summary>
        /// <param name="source"></param>
        /// <param name="sourceIndex"></param>
        /// <param name="dest"></param>
        /// <param name="count"></param>
        public byte[] InsertStart(byte[] source, int sourceIndex, byte[] dest, int count)
        {
            // A null dest is treated as empty, so the result is just the copied slice of source.
            if (dest == null)
            {
                dest = new byte[0];
            }
            int resultLength = dest.Length + count;
            byte[] resultByte = new byte[resultLength];
            Array.Copy(source, sourceIndex, resultByte, 0, count);
            Array.Copy(dest, 0, resultByte, count, dest.Length);
            return resultByte;
        }

        /// <summary>
        /// 调用读整行的统一入口
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public string ReadAnyLine(long position)
        {
            // A position equal to the length is allowed; it selects the last line by reading
            // backward only.
            _dataBuffer = new byte[0];  //清空上次的内容
            if (position < 0 || position > _stream.Length)
            {
                throw new EndOfStreamException();
            }
            _pos = position;
            _position = _pos;
            _stream.Position = position;
            ReadNextBytes();
            // The backward read starts at the requested position, so the result is the whole line
            // that contains it.
            ReadPreBytes(_position);
            if (_position == 0)
            {
                _preLinePosition = 0;
            }
            // At the end of the stream there is no next line, so the cursor is pinned to the
            // length.
            if (position == _stream.Length)
            {
                _nextLinePosition = _stream.Length;
            }
            return _encoding.GetString(_dataBuffer);
        }


        /// <summary>
        /// 读取第position前面的整行
        /// </summary>
        /// <param name="position"></param>
        private void ReadPreBytes(long position)
        {
            //接下来读取数据
            int count = _bufferSize;
            // Chunks end at position and walk backwards. With a size of 256 and a position of 600,
            // the chunks are 344..599, then 88..343, then a short chunk of 88 bytes at 0.
            if (position < _bufferSize)
            {
                count = (int)position;
                position = 0;
            }
            else
            {
                position = position - _bufferSize;
            }
            while (ReadBuffer(position, true, count) > 0)
            {
                int i = _byteLen - 1;
                while (!(i < 0))
                {
                    // While nothing has been collected yet, trailing CR and LF bytes belong to the
                    // end of the line before and are dropped one at a time, so a CRLF is skipped
                    // whole.
                    if (_byteBuffer[_byteLen - 1] == 13 || _byteBuffer[_byteLen - 1] == 10)  //说明前一个字节为0dh 后面为0ah
                    {
                        if (_dataBuffer.Length == 0)  //若最后一个字节为0ah 且记录数组为空  说明上一行的换行符并没有读，把字节长度减1
                        {
                            _byteLen--;
                            i--;
                            continue;
                        }
                    }
                    // The nearest break is found by scanning from the end of the chunk; the bytes
                    // after it complete the line.
                    if (_byteBuffer[i] == 13 || _byteBuffer[i] == 10) //说明找到的头
                    {
                        _dataBuffer = InsertStart(_byteBuffer, i + 1, _dataBuffer, _byteLen - i - 1);  //将找到最后位置之后的内容插入前面
                        _bytePos = i;      //记录回车符的位置
                        // The chunk began at position, so the line starts one byte past the break.
                        PreLinePosition = position + i + 1;  //记录此行的起始位置
                        // When the chunk ends in CR, one more byte is read; if it is LF, the start
                        // moves past it.
                        if (_byteBuffer[_byteLen - 1] == 13 && ReadBuffer(0, false, 1) > 0)
                        {
                            if (_byteBuffer[0] == 10)
                            {
                                _preLinePosition = _preLinePosition + 1;
                            }
                        }
                        break;
                    }
                    i--;
                }
                if (!(_bytePos < 0))
                {
                    _bytePos = -1;
                    break;
                }
                // No break in this chunk: all of it is part of the line, and the start stays at 0
                // unless an earlier chunk holds a break.
                _dataBuffer = InsertStart(_byteBuffer, 0, _dataBuffer, _byteLen);  //这时没有换行符，把它插入数组中
                _preLinePosition = 0;  //修改回车符的位置
                if (position == 0)
                {
                    break;
                }

                if (position < _bufferSize)
                {
                    count = (int)position;
                    position = 0;
                }
                else
                {
                    position = position - _bufferSize;
                }
            }
        }

        
        /// <summary>
        /// 交换两个 long类型的数据
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        private void Swap(ref long x, ref long y)
        {
            long temp = y;
            y = x;
            x = temp;
        }

        /// <summary>
        /// 读取第position后面的整行 无此方法,直接获得行处理方便
        /// </summary>
        private void ReadNextBytes()
        {
            //接下来读取数据
            while (ReadBuffer(0, false, _bufferSize) > 0)
            {
                int i = 0;
                int j = 0;
                bool blnEOF = true;//假定即将读取的为最后一行
                // Reads chunks from the stream's current position. It collects bytes up to the
                // first CR or LF and appends whole chunks that contain no break.
                while (i < _byteLen)
                {
                    byte ch = _byteBuffer[i];
                    if (ch == 13 || ch == 10)
                    {
                        _bytePos = i + 1;
                        // Absolute position just after byte i. For a chunk read from 100 with
                        // _byteLen 256, the stream stands at 356; a break at i=20 gives 356-236+1
                        // = 121.
                        _nextLinePosition = _stream.Position - (_byteLen - i) + 1;
                        if (_byteBuffer[j] == 13)
                        {
                            blnEOF = false;//不是最后一行

                            _nextLinePosition = _stream.Position - (_byteLen - j) + 1;
                            if (_byteBuffer[j + 1] == 10)
                            {
                                _nextLinePosition = _nextLinePosition + 1;
                            }
                            break;
                        }
                        else if (_byteBuffer[j] == 10)  //若上一个字节仍然是第一行的尾部
                        {
                            // A leading LF left from the previous line's CRLF is blanked and
                            // skipped by moving j past it.
                            _byteBuffer[j] = 0;
                            j++;
                        }
                        if (i > 0)
                        {
                            _dataBuffer = Append(_byteBuffer, j, _dataBuffer, i - j);
                        }
                        //判断是否已经到了行尾--读到最后一个字符时，要判断下一偏移位的值
                        if (ch == 13 && (_bytePos < _byteLen || ReadBuffer(0, false, _bufferSize) > 0))
                        {
                            //若要查找的字符不在内存中则需读取下一个缓存
                            if ((_bytePos < _byteLen && _byteBuffer[_bytePos] == 10) ||
                                (_bytePos == _byteLen && _byteBuffer[0] == 10))
                            {
                                // For CRLF the next line starts after both bytes. If the LF lies
                                // beyond the chunk, the next chunk has been read and is checked at
                                // index 0.
                                _nextLinePosition = _nextLinePosition + 1;
                                if (_nextLinePosition > _stream.Length) _nextLinePosition = _stream.Length - 1;
                                break;
                            }
                        }
                    }
                    i++;
                }
                if (!(_bytePos < 0))  
                {
                    _bytePos = -1;
                    break;
                }
                if (j > 1)//前面从前读，如果读到的换行符的长度大于1，则说明已经读取到第二行了
                {
                    break;  //后面同理
                }
                // Reached only when the chunk held no CR, so the whole chunk belongs to the line.
                if (blnEOF)
                    _dataBuffer = Append(_byteBuffer, 0, _dataBuffer, _byteLen);
            }
        }

        /// <summary>
        /// 读取下一行的数据
        /// </summary>
        /// <returns>读取数据，但不包括换行符</returns>
        public string ReadNextLine()
        {
            _dataBuffer = new byte[0];    //清空上次的内容
            // Continues from where the previous read left the next-line cursor.
            _stream.Position = _nextLinePosition;  //从指定的位置开始读取

            long pos = _nextLinePosition;
            ReadNextBytes();
            // The line just read started at pos, so it becomes the previous-line start, except
            // when reading from 0.
            if (_nextLinePosition != pos && pos > 0)
            {
                _preLinePosition = pos;
            }

            string returnValue = _encoding.GetString(_dataBuffer);
            return returnValue;
        }

        public string ReadPreLine()
        {
            _dataBuffer = new byte[0];    //清空上次的内容
            // Reading backward from the current line's start returns the line before it.
            _stream.Position = _preLinePosition;  //从指定的位置开始读取

            long pos = _preLinePosition;
            ReadPreBytes(_preLinePosition);
            // The line that was current now follows the one returned, so its start becomes the
            // next-line cursor.
            if (_preLinePosition != pos && pos > 0)
            {
                _nextLinePosition = pos;
            }

            string returnValue = _encoding.GetString(_dataBuffer);
            return returnValue;
        }

        /// <summary>
         /// 预读缓存
         /// </summary>
        /// <param name="position">stream读取的位置</param>
        /// <param name="isLeft">true 向前读取 false 向后读取</param>
        /// <param name="couont"></param>
        /// <returns></returns>
        public int ReadBuffer(long position, bool isLeft, int couont)
        {
            // The buffer is always _bufferSize long, so couont must not exceed it. A negative
            // position, or an exception from the stream, yields 0, which ends the callers' loops.
            _byteLen = 0;
            if (!(position < 0))
            {
                // Backward reads seek first; forward reads continue from the stream's current
                // position.
                if (isLeft) //向前查找，设置当前的位置
                {
                    _stream.Position = position;
                }
                try
                {
                    _byteBuffer = new byte[_bufferSize];  //给缓冲区一个大小
                    _byteLen = _stream.Read(_byteBuffer, 0, couont);
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
            return _byteLen;
        }

        /// <summary>
        /// Searches for the line whose first field is nearest to dateTime, assuming lines are in
        /// ascending time order. It returns that line's fields split on [*1sp1*]. The cursors, and
        /// findNextPosition, point at the chosen line and the line after it. An exact match returns
        /// at once.
        /// </summary>
        public string[] FindTimeDir(DateTime dateTime, ref long findNextPosition)
        {
            long preLinePosition = 0;
            string[] firstDTs;
            string[] lastDTs;
            string[] midLines = new string[0];
            // min starts at Int32.MaxValue milliseconds, so a line is recorded as closest only if
            // it is nearer than that; minLines still defaults to the first line.
            double min = 2147483647;
            string[] minLines = new string[0];
            double t0;
            double t1;
            // An empty stream gives an empty line, and firstDTs[0] then throws.
            string firstLine = ReadAnyLine(0);
            firstDTs = firstLine.Split(new string[] { "[*1sp1*]" },
                StringSplitOptions.RemoveEmptyEntries);
            minLines = firstDTs;
            DateTime oneDT = Convert.ToDateTime(firstDTs[0]);
            if (dateTime == oneDT)
            {
                preLinePosition = _preLinePosition;
                findNextPosition = _nextLinePosition;
                return firstDTs;
            }
            t0 = BetweenTime(dateTime, oneDT);
            t0 = Math.Abs(t0);
            if (t0 < min)
            {
                min = t0;
                preLinePosition = _preLinePosition;
                findNextPosition = _nextLinePosition;
                minLines = firstDTs;
            }

            // Reading at the length goes backward only, and trailing line breaks are skipped, so
            // this is the last line with content.
            string lastLine = ReadAnyLine(_stream.Length);
            lastDTs = lastLine.Split(new string[] { "[*1sp1*]" },
                StringSplitOptions.RemoveEmptyEntries);
            DateTime twoDT = Convert.ToDateTime(lastDTs[0]);
            if (dateTime == twoDT)
            {
                preLinePosition = _preLinePosition;
                findNextPosition = _nextLinePosition;
                return lastDTs;
            }
            t1 = BetweenTime(dateTime, twoDT);
            t1 = Math.Abs(t1);
            if (t1 < min)
            {
                min = t1;
                preLinePosition = _preLinePosition;
                findNextPosition = _nextLinePosition;
                minLines = lastDTs;
            }

            // The search works on byte positions, not line numbers; each probe reads the whole
            // line around GotoPos.
            int GotoPos = (int)_stream.Length / 2;
            int lastRange = GotoPos;
            while (true)
            {
                FindTimes++;
                string midLine = ReadAnyLine(GotoPos);
                midLines = midLine.Split(new string[] { "[*1sp1*]" },
                                    StringSplitOptions.RemoveEmptyEntries);
                DateTime midDT = Convert.ToDateTime(midLines[0]);
                if (dateTime == midDT)
                {
                    preLinePosition = _preLinePosition;
                    findNextPosition = _nextLinePosition;
                    return midLines;
                }
                double t = BetweenTime(dateTime, midDT);
                double ts = Math.Abs(t);
                if (ts < min)
                {
                    min = ts;
                    preLinePosition = _preLinePosition;
                    findNextPosition = _nextLinePosition;
                    minLines = midLines;
                }
                // The range halves on every probe. For a length of 1000 it goes 500, 250, 125, 62,
                // 31, 15, 7, 3, 1, 0, and the probe that sees 0 is the last.
                if (lastRange == 0)
                {
                    _preLinePosition = preLinePosition;
                    _nextLinePosition = findNextPosition;
                    return minLines;
                }
                // t is the target time minus this line's time, so a positive t means the target is
                // later and the probe moves forward.
                if (t > 0) //中点在 dateTime 之后
                {
                    lastRange = lastRange / 2;
                    GotoPos = GotoPos + lastRange;
                }
                else if (t < 0)
                {
                    lastRange = lastRange / 2;
                    GotoPos = GotoPos - lastRange;
                }
            }

        }

        /// <summary>
        /// 计算时间差的毫秒， 日期值 dt0 和 日期值dt1 的时间差毫秒 
        /// </summary>
        /// <param name="dt0"></param>
        /// <param name="dt1"></param>
        /// <returns></returns>
        public double BetweenTime(DateTime dt0, DateTime dt1)
        {
            // Positive when dt0 is later than dt1; for example, one second apart gives 1000.
            TimeSpan span = dt0 - dt1;
            double betSpan = span.TotalMilliseconds;
            return betSpan;
        }

        /// <summary>
        /// 计算时间差的毫秒 日期型字符串dtstr0 和 日期型字符串dtstr1 的时间差毫秒
        /// </summary>
        /// <param name="dtstr0">日期型字符串1</param>
        /// <param name="dtstr1">日期型字符串2</param>
        /// <returns>返回两字符串的时间差的毫秒数</returns>
        public double BetweenTime(string dtstr0, string dtstr1)
        {
            // Null or empty strings are rejected before parsing; other text that cannot be parsed
            // throws from Convert.ToDateTime.
            if (string.IsNullOrEmpty(dtstr0)) throw new ArgumentNullException("dtstr0");
            if (string.IsNullOrEmpty(dtstr1)) throw new ArgumentNullException("dtstr1");

            DateTime dt0 = Convert.ToDateTime(dtstr0);
            DateTime dt1 = Convert.ToDateTime(dtstr1);
            TimeSpan span = dt0 - dt1;
            double betSpan = span.TotalMilliseconds;
            return betSpan;
        }

        /// <summary>
        /// 从源流的一个位置复制指定长度的数据到当前流
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="offSet">目标流的开始位置</param>
        /// <param name="length">目标流所需的数据长度</param>
        /// <returns></returns>
        public bool PartCopy(Stream stream, int offSet, int length)
        {
            // Copies up to length bytes of this stream, starting at offSet, into stream in pieces
            // of at most 2048 bytes, flushing after each write.
            int bufferSize = 2048;

            //加入操作限制
            byte[] buffer = new byte[length < bufferSize ? length : bufferSize];

            Int32 bytesCopied = 0;

            _stream.Seek(offSet, SeekOrigin.Begin);
            Int32 bytesRead = _stream.Read(buffer, 0, buffer.Length);

            while (bytesRead > 0)
            {
                bytesCopied += bytesRead;
                stream.Write(buffer, 0, bytesRead);
                stream.Flush();

                //设置最大读取缓冲区
                Int32 rest = length - bytesCopied;
                Int32 LengthCopied = rest < bufferSize ? rest : bufferSize;
                // Example: a length of 5000 reads 2048, 2048 and then 904. The rest then becomes
                // 0, a zero-byte read returns 0 and the loop ends; it also ends early if the
                // source runs out.
                bytesRead = _stream.Read(buffer, 0, LengthCopied);

            }

            // The result is true whether or not all length bytes were available.
            return true;
        }

        /// <summary>
        /// 返回流的总长度
        /// </summary>
        /// <returns></returns>
        public long GetStreamLength()
        {
            long length = 0;
            if (_stream != null) length = _stream.Length;
            return length;
        }

        /// <summary>
        /// 获取索引的行数
        /// </summary>
        /// <returns></returns>
        public long GetIndexLineCount()
        {
            long lineCount = 0;
            // Saved so that measuring the first line leaves the caller's cursors as they were.
            long preLPosition = _preLinePosition;
            long nextLPosition = _nextLinePosition;
            string temp = ReadAnyLine(0);
            long nextPosition = NextLinePosition;
            long prePosition = PreLinePosition;
            _preLinePosition = preLPosition;
            _nextLinePosition = nextLPosition;
            // The first line's length includes its line break, so fixed-width lines divide the
            // stream exactly: 600 bytes of 60-byte lines gives 10.
            long oneLineLength = nextPosition - prePosition;
            long allLength = GetStreamLength();
            // An empty first line, or a total that is not a whole multiple of it, means lines
            // differ in length, and the count is refused.
            if (oneLineLength == 0 || allLength % oneLineLength != 0)
            {
                throw new System.Data.DataException("无内容或每行数据长度不同");
            }
            lineCount = allLength / oneLineLength;
            return lineCount;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // _stream is cleared before closing, so a second Close or Dispose finds null and does
            // nothing.
            Stream tempFile = _stream;
            _stream = null;
            if (tempFile != null)
            {
                tempFile.Close();
            }
        }
    }
}
