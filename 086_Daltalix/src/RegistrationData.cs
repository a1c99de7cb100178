/*
 * Holds a company, name and email as a serializable record and stores it in a file through the
 * Serialize helper. Create writes a blank record only when no file exists, and Load reads one only
 * when the file exists; otherwise each returns null.
 */
using System;
using System.IO;
using Daltalix.Common;

namespace Daltalix
{
    [Serializable]
    public class RegistrationData
    {
        private string company;
        private string name;
        private string email;

        public string Company
        {
            get { return company; }
            set { company = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        public void Save(string filePath)
        {
            Serialize.Save(this, filePath);
        }

        public static RegistrationData Create(string filePath)
        {
            // If the file already exists, it is left as it is and the caller gets null rather than
            // the stored record, so it must call Load instead.
            if (!File.Exists(filePath))
            {
                var regData = new RegistrationData();
                Serialize.Save(regData, filePath);
                return regData;
            }
            return null;
        }

        public static RegistrationData Load(string filePath)
        {
            if (File.Exists(filePath))
                return (RegistrationData)Serialize.Load(filePath);
            return null;
        }

        public RegistrationData()
        {
        }
    }
}
