// Stand-in for the PGPSnippet library, which no package registry serves: only the member that
// ucWykonawca calls, doing the real OpenPGP encryption with BouncyCastle.
using System.IO;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;

namespace PGPSnippet.PGPEncryption
{
    public static class PgpEncrypt
    {
        /// <summary>
        /// Encrypts inputFile to the key in the armored publicKeyFile and writes the message to outputFile.
        /// </summary>
        public static void EncryptFile(string outputFile, string inputFile, string publicKeyFile, bool armor, bool withIntegrityCheck)
        {
            PgpPublicKey key = ReadEncryptionKey(publicKeyFile);
            using (Stream file = File.Create(outputFile))
            using (Stream output = armor ? new ArmoredOutputStream(file) : file)
            {
                var generator = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, withIntegrityCheck, new SecureRandom());
                generator.AddMethod(key);
                using (Stream encrypted = generator.Open(output, new byte[1 << 16]))
                {
                    PgpUtilities.WriteFileToLiteralData(encrypted, PgpLiteralData.Binary, new FileInfo(inputFile), new byte[1 << 16]);
                }
            }
        }

        // The first encryption subkey, or the primary key where it alone can encrypt.
        private static PgpPublicKey ReadEncryptionKey(string publicKeyFile)
        {
            PgpPublicKey found = null;
            using (Stream input = PgpUtilities.GetDecoderStream(File.OpenRead(publicKeyFile)))
            {
                foreach (PgpPublicKeyRing ring in new PgpPublicKeyRingBundle(input).GetKeyRings())
                {
                    foreach (PgpPublicKey key in ring.GetPublicKeys())
                    {
                        if (key.IsEncryptionKey && (found == null || found.IsMasterKey))
                        {
                            found = key;
                        }
                    }
                }
            }
            if (found == null)
            {
                throw new PgpException("No encryption key in " + publicKeyFile);
            }
            return found;
        }
    }
}
