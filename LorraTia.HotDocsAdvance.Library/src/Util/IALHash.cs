/*
 * Declares hashing with a work factor and verification of input against a hash. It also declares
 * creating and checking a hash over provisioning create and metadata inputs, with the check taking
 * a salt.
 */
using System;
using System.Security.Cryptography;

using BCrypt.Net;

namespace LorraTia.HotDocsAdvance.Library.Util
{
    public interface IALHash
    {
        string GetHash(string input, int workFactor);
        bool Verify(string input, string hash);
        Boolean CheckProvisioningHash(ProvisioningCreate entity, ProvisioningMetaData entityMeta, string provisioningSalt, ILog log);
        string CreateProvisioningHash(ProvisioningCreate entity, ProvisioningMetaData entityMeta, ILog log);
    }
}
