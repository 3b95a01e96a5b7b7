/*
 * Declares two string operations, each taking a text and a key.
 */
using System;
using System.Security.Cryptography;

namespace LorraTia.Common
{
  public interface IStringExtensions_Dashes 
  {
    String RemoveDashes(String ciphertext, String key);

    String AddDashes(String plainText, String key);
  }
}
