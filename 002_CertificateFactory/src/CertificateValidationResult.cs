/*
 * Possible results of validating a certificate: pass, fail or none.
 */
namespace CertificateFactory
{
    public enum CertificateValidationResult
    {
        PASS,
        FAIL,
        NONE
    }
}
