/*
 * Settings the add-in reports to the tab: the host type (Revit is the only ExternalAppType),
 * version, subscription and computer name, whether the licence key is invalid, and the marker's
 * location with its length units as text.
 */
namespace RenroRix.NorrelioInterface.Model
{
    public enum ExternalAppType
    {
        Revit
    }

    public class ExternalAppLicenseStatus
    {
        public bool LicenseKeyInvalid { get; set; }
    }

    public class SetExternalAppConfiguration
    {
        public ExternalAppType ExternalAppType { get; set; }
        public string NorrelioVersion { get; set; }
        public string SubscriptionId { get; set; }
        public string ComputerName { get; set; }
        public bool LicenseKeyInvalid { get; set; }
        public string ExternalAppMarkerLengthUnits { get; set; }
        public NorrelioPoint ExternalAppMarkerLocation { get; set; }
    }
}
