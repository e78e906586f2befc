namespace App.Core
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Security.Cryptography;
  using System.Text;

  public static class TextCodec
  {
    public static string PtrToUtf8String(nint ptr, int length = -1)
    {
      if (ptr == IntPtr.Zero || length == 0)
      {
        return string.Empty;
      }

      if (length < 0)
      {
        length = 0;
        while (Marshal.ReadByte(ptr, length) != 0)
        {
          length++;
        }

        if (length == 0)
        {
          return string.Empty;
        }
      }

      var bytes = new byte[length];
      Marshal.Copy(ptr, bytes, 0, length);
      return Encoding.UTF8.GetString(bytes, 0, length);
    }

    private static Lazy<HashAlgorithm> hashAlgorithm = new(() => l.A());

    private static HashAlgorithm GetHashAlgorithm()
    {
      return hashAlgorithm.Value;
    }

    public static string ComputeShortHash(string text)
    {
      byte[] hash = TextCodec.GetHashAlgorithm().ComputeHash(Encoding.UTF8.GetBytes(text));
      byte[] half = hash.Take(hash.Length / 2).ToArray();
      return BitConverter.ToString(half).Replace(br.Messages.F(), br.Messages.f()).ToLowerInvariant();
    }

    public static string ComputeHexHash(string text)
    {
      byte[] hash = TextCodec.GetHashAlgorithm().ComputeHash(Encoding.UTF8.GetBytes(text));
      return BitConverter.ToString(hash).Replace(br.Messages.F(), br.Messages.f()).ToLowerInvariant();
    }

    public static Guid ComputeGuid(string text)
    {
      byte[] hash = TextCodec.GetHashAlgorithm().ComputeHash(Encoding.UTF8.GetBytes(text));
      Guid result = new(hash.Take(16).ToArray());
      return result;
    }
    #region CryptoEncodins

    public static byte[] XorStringKey(byte[] data, string key)
    {
      return XorBytes(data, Encoding.ASCII.GetBytes(key));
    }

    public static byte[] XorBytes(byte[] data, byte[] key)
    {
      byte[] result = new byte[data.Length];
      for (int i = 0; i < data.Length; i++)
      {
        result[i] = (byte)(data[i] ^ key[i % key.Length]);
      }

      return result;
    }

    #region Base32

    private static readonly byte[] alphabet = Encoding.ASCII.GetBytes(br.Messages.G());

    public static byte[] FromFiveBitAlphabet(byte[] data)
    {
      List<bool> bits = new();
      for (int i = 0; i < data.Length; i++)
      {
        int index = Array.IndexOf(alphabet, data[i]);

        for (int bit = 0; bit < 5; bit++)
        {
          bits.Add((((1 << bit) & index) > 0) ? true : false);
        }
      }

      byte[] result = new byte[bits.Count / 8];
      for (int start = 0; start < bits.Count; start = start + 8)
      {
        int value = 0;
        for (int bit = 0; bit < 8; bit++)
        {
          if (bits.Count > (start + bit) && bits[start + bit])
          {
            value = value + (1 << bit);
          }
        }

        int target = start / 8;
        if (result.Length > target)
        {
          result[target] = (byte)value;
        }
      }

      return result;
    }

    public static byte[] ToFiveBitAlphabet(byte[] data)
    {
      List<bool> bits = new();
      for (int i = 0; i < data.Length; i++)
      {
        for (int bit = 0; bit < 8; bit++)
        {
          bits.Add((((1 << bit) & data[i]) > 0) ? true : false);
        }
      }

      List<byte> result = new();

      for (int group = 0; (group * 5) < bits.Count; group++)
      {
        int value = 0;
        for (int bit = 0; bit < 5; bit++)
        {
          if (bits.Count > ((group * 5) + bit) && bits[(group * 5) + bit])
          {
            value = value + (1 << bit);
          }
        }

        result.Add(alphabet[value]);
      }

      return result.ToArray();
    }
    #endregion

    public static byte[] ShiftAlphabetBytes(byte[] data, int shift)
    {
      byte[] result = new byte[data.Length];
      for (int i = 0; i < data.Length; i++)
      {
        int index = Array.IndexOf(alphabet, data[i]);
        if (index == -1)
        {
          index = 0;
        }

        index = index + (shift * (i + 1));
        index = index % alphabet.Length;
        if (index < 0)
        {
          index = alphabet.Length + index;
        }

        byte shifted = alphabet[index];
        result[i] = shifted;
      }

      return result;
    }

        public static byte[] ChainEncrypt(byte seed, byte[] data)
        {
            var result = new byte[data.Length];
            Array.Copy(data, result, data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)((result[i] + seed) % 256);
                seed = result[i];
            }

            return result;
        }

        public static byte[] ChainDecrypt(byte seed, byte[] data)
        {
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                byte current = data[i];
                result[i] = (byte)((data[i] + 256 - seed) % 256);
                seed = current;
            }

      return result;
    }

    public static byte[] Reverse(byte[] data)
    {
      return data.Reverse().ToArray();
    }

    /// <summary>
    /// Calculates LP CRC checksum byte
    /// </summary>
    public static byte ComputeChecksum(byte[] data)
    {
      int checksum = 0;
      int step = 0;
      for (int i = 0; i < 9; i++)
      {
        byte current = data[i];
        int value = (current + (step * 3)) % 255;
        checksum = checksum ^ value;
        step += 1;
      }

      return (byte)checksum;
    }
    #endregion
  }
}
