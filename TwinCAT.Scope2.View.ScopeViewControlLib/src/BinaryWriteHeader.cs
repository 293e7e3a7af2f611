using System;
using System.IO;
using System.Text;
using TwinCAT.Ads;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    /// <summary>
    /// Structure of the TcClientScope Binary Data File-header
    /// </summary>
    /// <remarks>
    /// First 24 Bytes are identical to the Symfile - header 
    /// </remarks>
    internal class BinaryFileHeader
    {
        /// <summary>
        /// HeaderSize is computed once in the constructor. Changing Name or ChannelHeader
        /// afterwards leaves it stale.
        /// </summary>
        internal long HeaderSize;           //8 Bytes
        internal int NameSize;              //4 Bytes
        internal char[] Name;               //NameSize Bytes
        internal long StartTime;            //8 Bytes
        internal long EndTime;              //8 Bytes

        internal int ChannelCount;               //4 Bytes
        internal BinaryChannelHeader[] ChannelHeader;

        internal BinaryFileHeader(string name,long StartTime, long EndTime, BinaryChannelHeader[] cheader)
        {
           Name = name.ToCharArray();
           NameSize = Encoding.UTF8.GetByteCount(Name);

           this.StartTime = StartTime;
           this.EndTime = EndTime;

           ChannelCount = cheader.Length;
           ChannelHeader = cheader;

           // This must run last, because GetSize reads NameSize and every channel's HeaderSize.
           this.HeaderSize = GetSize();
        }

        /// <summary>
        /// Fixed part is 32 bytes. Add the name length and each channel's HeaderSize. Example: a
        /// 4-char name with two channels of 138 bytes gives 32 + 4 + 276 = 312.
        /// </summary>
        private long GetSize()
        {
            long size = 24; //First Block and BinaryVersion
            size += 8;      //HeaderSize

            size += NameSize;
            // Each channel's own size counts toward the file header, so channel headers must be
            // fully built before this one.
            foreach (BinaryChannelHeader h in ChannelHeader)
                size += h.HeaderSize;

            return size;
        }

        /// <summary>
        /// Write the header to an already openend memory stream
        /// </summary>
        /// <param name="writeStream">Memory stream were the header should be written to</param>
        internal void ToWriter(Stream writeStream)
        {
            // The writer is not disposed, so the caller keeps ownership of the stream and it stays
            // open.
            BinaryWriter sw = new BinaryWriter(writeStream);
            // Fields are written in exactly this order. A reader parses them positionally, so any
            // reordering breaks the file format.
            sw.Write(HeaderSize);

            sw.Write(NameSize);
            sw.Write(Name);
            sw.Write(StartTime);
            sw.Write(EndTime);

            sw.Write(ChannelCount);
            // Channel headers follow directly after ChannelCount, in array order.
            foreach (BinaryChannelHeader h in ChannelHeader)
                h.WriteHeader(sw);
        }
    }

    /// <summary>
    /// Structure of the channel header within the binary file
    /// </summary>
    internal class BinaryChannelHeader
    {
        /// <summary>
        /// The byte counts after each field describe the on-disk layout. HeaderSize counts the
        /// string lengths as UTF-8 bytes.
        /// </summary>
        internal long HeaderSize;       //8 Bytes
        internal int NameSize;          //4 Bytes
        internal char[] Name;           //NameSize bytes

        internal int NetIdSize;         //4 Bytes
        internal char[] NetId;          //NetIdSize bytes
        internal int Port;              //4 Bytes
        internal long Sampletime;       //8 Bytes
        internal bool SymbolBased;      //1 Byte

        internal int SymbolNameSize;    //4 Bytes
        internal char[] symbolName;     //symboleNameSize Bytes
        internal int SymbolCommentSize;  //4 Bytes
        internal char[] SymbolComment;  //SymboleCommentsSize Bytes

        internal long IndexGroup;       //8 Bytes
        internal long IndexOffset;      //8 Bytes

        internal int DataTypeSize;     //4 Bytes
        internal char[] DataType;       //DataTypeSize Bytes
        internal int DataTypeId;       //4 Bytes
        internal int VariableSize;      //4 Bytes

        internal long SampleCount;      //8 Bytes
        internal long DataSize;         //8 Bytes
        internal long DataStartPosition;//8 Bytes

        internal double ScaleFactor;       //8 Bytes
        internal double Offset;        //8 Bytes
        internal ulong BitMask;         //8 Bytes

        /// <summary>
        /// String fields are taken from the acquisition. style supplies only the scaling and mask
        /// values.
        /// </summary>
        internal BinaryChannelHeader(string name,Acquisition acquise,ChannelStyle style)
        {
            this.Name = name.ToCharArray();
            this.NameSize = Encoding.UTF8.GetByteCount(this.Name);

            this.NetId = acquise.AmsNetIdString.ToCharArray();
            this.NetIdSize = Encoding.UTF8.GetByteCount(NetId);

            this.Port = acquise.TargetPort;
            this.Sampletime = acquise.SampleTime;
            this.SymbolBased = acquise.IsSymbolBased;

            this.symbolName = acquise.SymbolName.ToCharArray();
            this.SymbolNameSize = Encoding.UTF8.GetByteCount(symbolName);

            this.SymbolComment = acquise.SymbolComment.ToCharArray();
            this.SymbolCommentSize = Encoding.UTF8.GetByteCount(SymbolComment);

            this.IndexGroup = acquise.IndexGroup;
            this.IndexOffset = acquise.IndexOffset;

            // The data type is stored twice: once as its enum name text and once as its numeric
            // id.
            this.DataType = acquise.DataType.ToString().ToCharArray();
            this.DataTypeSize = Encoding.UTF8.GetByteCount(DataType);

            this.DataTypeId = (int)acquise.DataType;
            this.VariableSize = (int)acquise.VariableSize;

            // This is computed before the style fields are assigned. That is fine, because the
            // size depends only on the string lengths.
            this.HeaderSize = GetSize();

            this.BitMask = style.BitMask;
            this.ScaleFactor = style.ScaleFactor;
            this.Offset = style.Offset;
        }

        /// <summary>
        /// Fixed part is 56 + 32 + 1 + 16 + 8 = 113 bytes, plus the five string lengths. Example:
        /// lengths 3, 11, 6, 0 and 5 give 113 + 25 = 138.
        /// </summary>
        private long GetSize()
        {
            long size =  56;  //HeaderSize + NameSize + NetIdSize + Port + SampleTime + SymbolBased
            size += 32;       //IndexGroup + IndexOffset + DataTypeId + VariableSize
            size +=  1;       //SymbolBased as byte
            size += 16;      //SampleCound + DataSize
            size += 8;      //Datastart position

            size += this.NameSize;
            size += this.NetIdSize;
            size += this.SymbolNameSize;
            size += this.SymbolCommentSize;
            size += this.DataTypeSize;

            return size;
        }

        /// <summary>
        /// take the current header and write it to a file. to create correct output, wirteheadr have to execute exatcly here, and not an othe place
        /// </summary>
        /// <param name="writer"></param>
        internal void WriteHeader(BinaryWriter writer)
        {
            // The order here defines the channel record layout. It must match whatever reads the
            // file.
            writer.Write(this.HeaderSize);
            writer.Write(this.NameSize);
            writer.Write(this.Name);

            writer.Write(this.NetIdSize);
            writer.Write(this.NetId);

            writer.Write(this.Port);
            writer.Write(this.Sampletime);
            writer.Write(this.SymbolBased);

            writer.Write(this.SymbolNameSize);
            writer.Write(this.symbolName);

            writer.Write(this.SymbolCommentSize);
            writer.Write(this.SymbolComment);

            writer.Write(this.IndexGroup);
            writer.Write(this.IndexOffset);

            writer.Write(this.DataTypeSize);
            writer.Write(this.DataType);
            writer.Write(this.DataTypeId);
            writer.Write(this.VariableSize);

            // SampleCount, DataSize and DataStartPosition are never set in the constructor. They
            // are written as whatever was assigned before this call, or 0 if nothing was.
            writer.Write(this.SampleCount);
            writer.Write(this.DataSize);
            writer.Write(this.DataStartPosition);

            // Offset is written before ScaleFactor. This order differs from the field
            // declarations, and readers rely on the written order.
            writer.Write(this.Offset);
            writer.Write(this.ScaleFactor);
            writer.Write(this.BitMask);
        }
    }
}
