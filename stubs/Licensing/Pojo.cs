// Stand-in for the maker's licensing library (its result and user types); the licence server always refuses.
namespace RenroRix.ZenlaNia.Common.Licensing.Pojo
{
    public enum LicenseValidationResult
    {
        Unset,
        Valid,
        LicenseExpired,
        MaxSeatsLimitReached,
        MaxFloatingSeatsLimitReached,
        KeepAliveSuccessfully,
        Refused
    }

    public enum EndUserAction
    {
        Login,
        KeepAlive,
        Logout
    }

    public enum DeferActions
    {
        NewKeySwitch,
        Exit,
        Cancel
    }

    public enum UserLicenseType
    {
        Undefined
    }

    public class EndUserInformation
    {
        public string SubscriptionId { get; set; }
        public string DisplayName { get; set; }
        public UserLicenseType LicenseType { get; set; }
    }

    public static class LicenseValidationResultHelper
    {
        public static bool IsContinuable(LicenseValidationResult result)
        {
            return result == LicenseValidationResult.LicenseExpired
                || result == LicenseValidationResult.MaxSeatsLimitReached
                || result == LicenseValidationResult.MaxFloatingSeatsLimitReached;
        }
    }
}
