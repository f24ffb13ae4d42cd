// Part of the stand-in for the app's sign-in service: signs ID tokens and publishes the key.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TESSALink.Server.SignIn
{
    /// <summary>
    /// Signs ID tokens (RS256 JWTs) with an RSA key kept in the data folder, and gives the public
    /// half as a JSON Web Key Set for the discovery document's jwks_uri.
    /// </summary>
    public class TokenSigner
    {
        private readonly RSA _rsa;
        private readonly string _keyId;

        public TokenSigner(ServerSettings settings)
        {
            Directory.CreateDirectory(settings.DataDirectory);
            string keyFile = Path.Combine(settings.DataDirectory, "signing-key.pem");
            _rsa = RSA.Create();

            if (System.IO.File.Exists(keyFile))
            {
                _rsa.ImportFromPem(System.IO.File.ReadAllText(keyFile));
            }
            else
            {
                _rsa.KeySize = 2048;
                System.IO.File.WriteAllText(keyFile, _rsa.ExportPkcs8PrivateKeyPem());
            }

            RSAParameters parameters = _rsa.ExportParameters(false);
            _keyId = Base64Url(SHA256.HashData(parameters.Modulus)).Substring(0, 16);
        }

        public JObject KeySet()
        {
            RSAParameters parameters = _rsa.ExportParameters(false);
            return new JObject
            {
                ["keys"] = new JArray(new JObject
                {
                    ["kty"] = "RSA",
                    ["use"] = "sig",
                    ["alg"] = "RS256",
                    ["kid"] = _keyId,
                    ["n"] = Base64Url(parameters.Modulus),
                    ["e"] = Base64Url(parameters.Exponent)
                })
            };
        }

        public string Sign(JObject payload)
        {
            var header = new JObject { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = _keyId };
            string signingInput = Base64Url(Encoding.UTF8.GetBytes(header.ToString(Formatting.None))) + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            byte[] signature = _rsa.SignData(Encoding.ASCII.GetBytes(signingInput), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return signingInput + "." + Base64Url(signature);
        }

        public static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
