/*
 * Declares an empty Logger class with no members or behaviour.
 */
using System.Web;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace LantaDor.Utils
{
    public class Logger
    {

    }
    
}
