/*
 * Holds the licence-checking public key as a PEM text constant, with BEGIN and END lines and a
 * newline after each line.
 */
using System.Security.Cryptography;

namespace BaikaPro.Application.Licensing;

public static class BaikaLicensing
{
    public const string PublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAESO4LPcSjWSWPvWjUnDBGazfQF7Zc\n" +
        "Fohz0EH3tnY0DNmDxri8Imhjlho1NaUfj0kV+yJbgOK/MhBWScRGwqsAxQ==\n" +
        "-----END PUBLIC KEY-----\n";
}
