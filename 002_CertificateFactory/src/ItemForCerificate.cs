/*
 * Holds the fields of an item to be certified and keeps a three-digit checksum in step with them.
 * Every setter recomputes _crc from all fields, and Pin packs that checksum above a three-digit
 * stored pin. The constructor draws a random pin before computing the first checksum. Items travel
 * as Base64-encoded JSON through ConvertToBase64 and Deserialize.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace CertificateFactory
{
    [Serializable]
    public class ItemForCerificate
    {
        private string _description1;
        public string Description1
        {
            get { return _description1;}
            set { _description1 = value; _crc = calculateCRC(); }  // whenever any of the properties changes, need adjust CRC
        }

        private string _description2;
        public string Description2
        {
            get { return _description2; }
            set { _description2 = value; _crc = calculateCRC(); }
        }

        private string _date;
        public string Date
        {
            get { return _date; }
            set { _date = value; _crc = calculateCRC(); }
        }

        private int _crc;
        private int _pin;
        public int Pin
        {
            // For example, a _crc of 417 and a _pin of 23 give 417023.
            get { return _crc*1000 + _pin; }
            // Only the last three digits are kept, so setting 417023 stores 23, and the checksum
            // digits in the given value are ignored.
            set { _pin = value % 1000;  _crc = calculateCRC();}
        }

        private int _controlValue = 515151;
        public int ControlValue
        {
            get { return _controlValue; }
            set { _controlValue = value; _crc = calculateCRC(); }
        }

        private int calculateCRC()
        {
            // A null description or date throws here, including when the call comes from any
            // setter.
            string inputString = _description1.ToLower().Replace(" ", "");
            inputString += _description2.ToLower().Replace(" ", "");
            inputString += _date.ToLower().Replace(" ", "");
            inputString += _controlValue.ToString().ToLower().Replace(" ", "");
            inputString += _pin.ToString().ToLower().Replace(" ", "");

            int returnValue = 0;
            foreach (byte c in Encoding.UTF8.GetBytes(inputString.ToLower()))
            {
                returnValue += c;
            }
            // Sums the UTF-8 byte values and keeps the range 0..999; for example, the input "ab"
            // gives 97+98=195.
            return returnValue % 1000;
        }

        public bool isRecordValid()
        {
            if (_controlValue == 515151)
            {
                return true;
            }

            return false;
        }

        public ItemForCerificate(string description1, string description2, string date)
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] randomBytes = new byte[4];
                rng.GetBytes(randomBytes);
                // Taking the unsigned value modulo 1000 keeps the pin within 0..999.
                _pin = (int)(BitConverter.ToUInt32(randomBytes, 0) % 1000);
            }

            _description1 = description1;
            _description2 = description2;
            _date = date;

            _crc = calculateCRC();
        }

        public static ItemForCerificate Deserialize (string insputString)
        {
            byte[] data = Convert.FromBase64String(insputString);
            return JsonConvert.DeserializeObject<ItemForCerificate>(Encoding.UTF8.GetString(data));
        }

        public static string ConvertToBase64 (ItemForCerificate newItem)
        {
            string jsonString = JsonConvert.SerializeObject(newItem);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));
        }
    }
}
