// Stand-in for the maker's licensing library (its licence service); the licence server always refuses.
using System;
using System.IO;
using RenroRix.ZenlaNia.Common.Licensing.Pojo;

namespace RenroRix.ZenlaNia.Common.Licensing
{
    public class LicenseService
    {
        private readonly string keyFile;

        public LicenseService(string product, string version, string hostVersion)
        {
            // One folder per product under the user's application data.
            string folder = string.Join("_", product.Split(Path.GetInvalidFileNameChars()));
            keyFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folder, "license.key");
        }

        public string LoadSerialKey()
        {
            return File.Exists(keyFile) ? File.ReadAllText(keyFile) : null;
        }

        public void SaveSerialKey(string key)
        {
            // An empty key removes the stored one.
            if (string.IsNullOrEmpty(key))
            {
                if (File.Exists(keyFile))
                {
                    File.Delete(keyFile);
                }
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(keyFile));
            File.WriteAllText(keyFile, key);
        }

        public LicenseValidationResult Validate(string key, EndUserAction action, out bool forceRecurringValidation, out DateTime? nextOrderDate, out EndUserInformation endUserInformation)
        {
            forceRecurringValidation = false;
            nextOrderDate = null;
            endUserInformation = null;
            return LicenseServer.Ask(key, action);
        }

        public DeferActions ProcessLicenseValidation(LicenseValidationResult result, string existingKey, bool forceRecurringValidation, out string newKey)
        {
            // There is no dialog to ask for another key.
            newKey = null;
            return DeferActions.Cancel;
        }

        public void Logout()
        {
            LicenseServer.Ask(LoadSerialKey(), EndUserAction.Logout);
        }
    }

    internal static class LicenseServer
    {
        public static LicenseValidationResult Ask(string key, EndUserAction action)
        {
            // The server cannot be reached, so every key and action is refused.
            return LicenseValidationResult.Refused;
        }
    }
}
