namespace App.Core
{
  using System.Security.Cryptography;

  internal static class l
  {
    internal static HashAlgorithm A()
    {
      return SHA256.Create();
    }
  }
}
