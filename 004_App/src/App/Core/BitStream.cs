namespace App.Core
{
  using System;
  using System.IO;

  public class BitStream : Stream
  {
    private byte[] buffer;
    private long position;
    private byte[] GetBuffer()
    {
      return this.buffer;
    }

    private void SetBuffer(byte[] value)
    {
      this.buffer = value;
    }

    public BitStream(int length)
    {
      this.SetBuffer(new byte[length]);
    }

    public BitStream(byte[] data)
    {
      this.SetBuffer(data);
    }

    public override bool CanRead
    {
      get
      {
        return true;
      }
    }

    public override bool CanSeek
    {
      get
      {
        return true;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return true;
      }
    }

    public override void Flush()
    {
    }

    public override long Length
    {
      get
      {
        return this.GetBuffer().Length * 8;
      }
    }

    public override long Position
    {
      get
      {
        return this.position;
      }
      set
      {
        this.position = value;
      }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      var bitPosition = this.Position;
      bitPosition += offset;

      int targetByte = 0;
      int targetBit = 0;
      var sourceByte = bitPosition >> 3;
      var sourceBit = (int)(bitPosition - (bitPosition >> 3 << 3));
      while (bitPosition < this.Position + offset + count && bitPosition < this.Length)
      {
        if ((this.GetBuffer()[sourceByte] & 1 << (7 - sourceBit)) != 0)
        {
          buffer[targetByte] = (byte)(buffer[targetByte] | 1 << (7 - targetBit));
        }
        else
        {
          buffer[targetByte] = (byte)(buffer[targetByte] & 0xffffffff - (1 << (7 - targetBit)));
        }

        bitPosition++;
        if (sourceBit == 7)
        {
          sourceBit = 0;
          sourceByte++;
        }
        else
        {
          sourceBit++;
        }

        if (targetBit == 7)
        {
          targetBit = 0;
          targetByte++;
        }
        else
        {
          targetBit++;
        }
      }

      var bitsRead = (int)(bitPosition - this.Position - offset);
      this.Position = bitPosition;
      return bitsRead;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      switch (origin)
      {
        case SeekOrigin.Begin:
          this.Position = offset;
          break;
        case SeekOrigin.Current:
          this.Position = this.Position + offset;
          break;
        case SeekOrigin.End:
          this.Position = this.Length + offset;
          break;
      }

      return this.Position;
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      var bitPosition = this.Position;
      var sourceByte = offset >> 3;
      var sourceBit = offset - (offset >> 3 << 3);
      var targetByte = bitPosition >> 3;
      var targetBit = (int)(bitPosition - (bitPosition >> 3 << 3));
      while (bitPosition < this.Position + count && bitPosition < this.Length)
      {
        if ((buffer[sourceByte] & 1 << 7 - sourceBit) != 0)
        {
          this.GetBuffer()[targetByte] = (byte)(this.GetBuffer()[targetByte] | 1 << 7 - targetBit);
        }
        else
        {
          this.GetBuffer()[targetByte] = (byte)(this.GetBuffer()[targetByte] & 0xffffffff - (1u << 7 - targetBit));
        }

        bitPosition++;
        if (targetBit == 7)
        {
          targetBit = 0;
          targetByte++;
        }
        else
        {
          targetBit++;
        }

        if (sourceBit == 7)
        {
          sourceBit = 0;
          sourceByte++;
        }
        else
        {
          sourceBit++;
        }
      }

      this.Position = bitPosition;
    }
  }
}
