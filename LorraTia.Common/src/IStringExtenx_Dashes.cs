using System;
using System.Security.Cryptography;

namespace LorraTia.Common
{
  public interface IStringExtenx_Dashes 
  {
    String RemoveDashes(String ciphertext, String key);

    String AddDashes(String plainText, String key);
  }
}
