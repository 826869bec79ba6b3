/*
 * Checks that a certificate item survives the trip through Base64, encryption, decryption and
 * deserialization with its fields, pin and validity intact. It also checks that the pin's upper
 * digits change when a field changes, and that an altered control value makes the record invalid.
 */
using CertificateFactory;
using Xunit;

namespace CertificateCreator.Tests
{
    public class CertificateTests
    {
        [Fact]
        public void ItemRoundTripsThroughEncryptedCertificate()
        {
            ItemForCerificate item = new ItemForCerificate("Jan Kowalski", "Sprawdzian z ułamków", "2026-12-01");
            Certificate cert = new Certificate(ItemForCerificate.ConvertToBase64(item));

            ItemForCerificate back = ItemForCerificate.Deserialize(Certificate.Decrypt(cert.Encrypted));

            Assert.NotEqual(ItemForCerificate.ConvertToBase64(item), cert.Encrypted);
            Assert.Equal("Jan Kowalski", back.Description1);
            Assert.Equal("Sprawdzian z ułamków", back.Description2);
            Assert.Equal("2026-12-01", back.Date);
            Assert.Equal(item.Pin, back.Pin);
            Assert.True(back.isRecordValid());
        }

        [Fact]
        public void PinCheckPartFollowsTheFieldsAndControlValueDecidesValidity()
        {
            ItemForCerificate item = new ItemForCerificate("Jan Kowalski", "Sprawdzian", "2026-12-01");
            // Integer division by 1000 drops the pin's last three digits, so a one-letter change
            // to Description1 must alter the rest.
            int check = item.Pin / 1000;

            item.Description1 = "Jan Kowalskj";
            Assert.NotEqual(check, item.Pin / 1000);

            item.ControlValue = 515152;
            Assert.False(item.isRecordValid());
        }
    }
}
