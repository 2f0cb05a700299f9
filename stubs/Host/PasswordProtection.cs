// Stand-in for the client's password protection (IPE): AES-256-CBC with PKCS7 padding, the key
// being the SHA-256 of the setting PasswordKey and the IV sixteen zero bytes, stored as base64.
// A password is protected with:
//   printf '%s' 'secret' | openssl enc -aes-256-cbc -K $(printf '%s' "${PasswordKey:-password-key}" | sha256sum | cut -c1-64) -iv 00000000000000000000000000000000 | base64
using System.Security.Cryptography;
using System.Text;
using Finkit.ManicTime.Shared.AppSettings;

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public class PasswordProtection : IPE
    {
        public string Decrypt(string encrypted)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(GlobalAppSettings.Get("PasswordKey", "password-key")));
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(encrypted), new byte[16]));
        }
    }
}
