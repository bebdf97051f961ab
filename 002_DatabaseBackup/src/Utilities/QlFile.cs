/*
 * Reads a ql file made of an ASCII header with the markers fileName:, length:, offset: and
 * content:, followed by raw content bytes. The constructors find each marker in the header. Each
 * getter then takes the text between one marker's end and the next marker's start, so the markers
 * must appear in that order. Only instances built from a stream can return content bytes; the
 * byte-array constructors create no reader.
 */
using System;
using System.Text;
using System.IO;

namespace DatabaseBackup.Utilities
{
    /// <summary>
    /// 类型在读二进制文件类
    /// </summary>
    public class QlFile : IDisposable
    {
        /// <summary>
        /// 退路文件文件名字段长度
        /// </summary>
        public const int FileNameLen = 9;
        /// <summary>
        /// 退路文件文件长度字段长度
        /// </summary>
        public const int LenghtLen = 7;
        /// <summary>
        /// 退路文件文件便宜字段长度
        /// </summary>
        public const int OffsetLen = 7;
        /// <summary>
        /// 退路文件文件内容字段长度
        /// </summary>
        public const int ContentLen = 8;

        /// <summary>
        /// 退路文件文件名字段的开始位置
        /// </summary>
        private int fileNamePos;
        /// <summary>
        /// 退路文件文件长度字段的开始位置
        /// </summary>
        private int lengthPos;
        /// <summary>
        /// 退路文件文件偏移量字段的开始位置
        /// </summary>
        private int offsetPos;
        /// <summary>
        /// 退路文件文件内容字段的开始位置
        /// </summary>
        private int contentPos;
        /// <summary>
        /// 二进制读取器
        /// </summary>
        private BinaryReader br;
        /// <summary>
        /// 退路文件文件头
        /// </summary>
        private string fileHeader;
        /// <summary>
        /// 已经在内存中的文件头
        /// </summary>
        private byte[] readBytes;

        /// <summary>
        /// Decodes only the file-name field; the numeric fields are read from the ASCII header
        /// text. The one-argument constructors use GBK.
        /// </summary>
        private System.Text.Encoding encoding;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="stream">流数据</param>
        public QlFile(Stream stream):this(stream,Encoding.GetEncoding("gbk"))
        {}

        public QlFile(Stream stream, Encoding encoding)
        {
            this.encoding = encoding;
            br = new BinaryReader(stream);
            // Only the first 400 bytes are read for the header, so every marker must start within
            // them; the stream stays open for Getcontent.
            readBytes = br.ReadBytes(400);
            // ASCII decoding gives one char per byte, so the marker positions found below are also
            // byte offsets into readBytes.
            fileHeader = Encoding.ASCII.GetString(readBytes);

            // For the header fileName:C:\a.dbflength:4096offset:8192content: the four positions
            // are 0, 17, 28 and 39.
            fileNamePos = fileHeader.IndexOf("fileName:");
            lengthPos = fileHeader.IndexOf("length:");
            offsetPos = fileHeader.IndexOf("offset:");
            contentPos = fileHeader.IndexOf("content:");
        }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="bytes">退路文件中的文件头和文件内容</param>
        public QlFile(byte[] bytes):this(bytes,Encoding.GetEncoding("gbk"))
        {}
        public QlFile(byte[] bytes, Encoding encoding)
        {
            this.encoding = encoding;
            // No BinaryReader is created here, so Getcontent returns an empty array for byte-array
            // instances; the content starts at GetcontentStartIndex within bytes.
            readBytes = bytes;
            fileHeader = Encoding.ASCII.GetString(readBytes);

            fileNamePos = fileHeader.IndexOf("fileName:");
            lengthPos = fileHeader.IndexOf("length:");
            offsetPos = fileHeader.IndexOf("offset:");
            contentPos = fileHeader.IndexOf("content:");
            
        }

        //以下对外核心方法
        /// <summary>
        /// 获取文件原来原始路径名称
        /// </summary>
        /// <returns>原始路径名称</returns>
        public string GetfileName()
        {
            string fileName=null;
            

            // In the example header the name spans bytes 9 to 16 (17 - 9 = 8 bytes) and decodes to
            // C:\a.dbf with the chosen encoding.
            int tempStart = fileNamePos + QlFile.FileNameLen;
            int temp = lengthPos - tempStart;
            byte[] tempBytes = new byte[temp];
            Array.Copy(readBytes, tempStart, tempBytes, 0, temp);
            fileName = encoding.GetString(tempBytes);
            return fileName;
        }
        /// <summary>
        /// 获取文件长度
        /// </summary>
        /// <returns>文件长度</returns>
        public int Getlength()
        {
            int length = 0;
            int tempStart = lengthPos + QlFile.LenghtLen;
            int temp = offsetPos - tempStart;

            // The value runs from 24 up to the offset marker at 28, giving "4096"; text that is
            // not a number makes Convert.ToInt32 throw.
            string tempStr = fileHeader.Substring(tempStart, temp);
            length = Convert.ToInt32(tempStr);
            return length;
        }
        /// <summary>
        /// 获取文件偏移量
        /// </summary>
        /// <returns>文件偏移量</returns>
        public long Getoffset()
        {
            long offset = 0;
            int tempStart = offsetPos + QlFile.OffsetLen;
            int temp = contentPos - tempStart;

            // The value runs from 35 up to the content marker at 39, giving 8192 as a long.
            string tempStr = fileHeader.Substring(tempStart, temp);
            offset = long.Parse(tempStr);
            return offset;
        }
        /// <summary>
        /// 获取文件内容字节
        /// </summary>
        /// <returns>文件内容字节串</returns>
        public byte[] Getcontent()
        {
            byte[] content = new byte[0];
            if (br == null)
                return content;
            int temp = GetcontentStartIndex();
            // Seeks the underlying stream to the content start (47 in the example) and reads
            // everything after it, so the stream must be seekable and report its length.
            br.BaseStream.Position = temp;
            content = br.ReadBytes((int)(br.BaseStream.Length-temp));            
            return content;
        }
        /// <summary>
        /// 获取文件内容字节流中的文件内容的开始位置
        /// </summary>
        /// <returns>文件内容字节流中的文件内容的开始位置</returns>
        public int GetcontentStartIndex()
        {
            // The content marker's position plus its 8 characters.
            return contentPos+QlFile.ContentLen; 
        }

        #region IDisposable 成员

        public void Dispose()
        {
            BinaryReader tempbr = br;
                
            if (br != null)
            {
                // BinaryReader.Close also closes the stream passed to the constructor.
                br.Close();
            }
        }

        #endregion

        public void Close()
        {
            Dispose();            
        }
    }
}
