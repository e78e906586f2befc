namespace App.Core
{
  using System.IO;
  using System.Text;

  public static class Base32
  {
    public static string ToBase32(this byte[] data)
    {
      StringBuilder result = new();
      BitStream stream = new(data);

      byte[] chunk = new byte[1];
      int bitsRead;
      do
      {
        chunk[0] = 0;
        bitsRead = stream.Read(chunk, 0, 6);
        if (bitsRead != 6)
        {
          break;
        }

        if (chunk[0] >> 3 == 31)
        {
          result.Append(alphabet[61]);
          _ = stream.Seek(-1, SeekOrigin.Current);
        }
        else if (chunk[0] >> 3 == 30)
        {
          result.Append(alphabet[60]);
          _ = stream.Seek(-1, SeekOrigin.Current);
        }
        else
        {
          result.Append(alphabet[chunk[0] >> 2]);
        }
      }
      while (true);

      if (bitsRead != 0)
      {
        result.Append(alphabet[chunk[0] >> (8 - bitsRead)]);
      }

      return result.ToString();
    }

    public static byte[] FromBase32(this string text)
    {
      int charIndex = 0;
      BitStream stream = new(text.Length * 6 / 8);
      foreach (char character in text)
      {
        int index = alphabet.IndexOf(character);
        if (charIndex == text.Length - 1)
        {
          int bitOffset = (int)(stream.Position % 8);
          if (bitOffset == 0)
          {
            throw new InvalidDataException(br.Messages.d());
          }

          if (index >> (8 - bitOffset) > 0)
          {
            throw new InvalidDataException(br.Messages.E());
          }

          stream.Write(new[] { (byte)(index << bitOffset) }, 0, 8 - bitOffset);
        }
        else if (index == 60)
        {
          stream.Write(new byte[] { 0b11110000 }, 0, 5);
        }
        else if (index == 61)
        {
          stream.Write(new byte[] { 0b11111000 }, 0, 5);
        }
        else
        {
          stream.Write(new[] { (byte)index }, 2, 6);
        }

        charIndex++;
      }

      byte[] result = new byte[stream.Position / 8];
      _ = stream.Seek(0, SeekOrigin.Begin);
      _ = stream.Read(result, 0, (result.Length * 8));
      return result;
    }

    private static string alphabet = br.Messages.e();
  }
}
