/*
 * Keeps one LicenseService per add-in assembly in a static dictionary that the constructor fills,
 * and every static method looks up its assembly there. Validate checks the stored serial key at
 * login and hands failures to the service's prompt handling until it gets a result it can stop on.
 * A background thread then re-checks the stored key with KeepAlive every two minutes and reports
 * changes to a callback. Stopping that thread under the shared etoken lock sends a Logout
 * validation on a new thread. Card carries display text for a product and binds it to a Revit
 * external command type.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Text.Json;

using RenroRix.ZenlaNia.Common.Licensing;
using RenroRix.ZenlaNia.Common.Licensing.Pojo;

namespace RenroRix.ZenlaNia
{
    /// <summary>
    /// Holds the display lines and key for one product, plus the command type that the product
    /// opens.
    /// </summary>
    public class Card
    {
        private Type addinType;

        public string Header { get; set; }
        public string NameLine { get; set; }
        public string PriceLine { get; set; }
        public string RecurranceLine { get; set; }
        public string ExpireLine { get; set; }
        public string StatusLine { get; set; }
        public string LicenseKey { get; set; }
        public Type AddinType
        {
            get { return addinType; }
            set
            {
                // The setter rejects any type that does not implement IExternalCommand, so
                // AddinType holds either null or a command type.
                if (!value.GetInterfaces().Contains(typeof(IExternalCommand)))
                {
                    throw new ArgumentException("Addin type must implement " + typeof(IExternalCommand).FullName);
                }
                addinType = value;
            }
        }
    }

    public class LicenseManager
    {
        /// <summary>
        /// Wait between keep-alive rounds, which is 2 minutes or 120000 ms.
        /// </summary>
        private const double UpdateTreashholdMinutes = 2;

        /// <summary>
        /// Shared by all instances, so a license service registered by one constructor call is
        /// visible to every static method.
        /// </summary>
        private static Dictionary<Assembly, LicenseService> AddingDictionary;

        private TrialModeAvailability TrialModeAvailability;

        private static Thread AutoUpdateLicenseDataThread;
        private static bool CloseAutoUpdateLicenseDataThread = false;

        /// <summary>
        /// Latest result from Validate or from a keep-alive round, which the background thread
        /// compares against to detect a change.
        /// </summary>
        public static LicenseValidationResult LicenseValidationResult { get; private set; }

        public LicenseManager(string product, UIControlledApplication app, Assembly productsAssembly)
        {
            if (AddingDictionary == null)
            {
                AddingDictionary = new Dictionary<Assembly, LicenseService>();
            }

            // ##################################################################################################
            // #                                     SETUP PLUGIN LICENSING                                     #
            // ##################################################################################################
            if (!AddingDictionary.ContainsKey(productsAssembly))
            {
                var productVersion = productsAssembly.GetName().Version;
                string version = $"{productVersion.Major}.{productVersion.Minor}.{productVersion.Build}";
                AddingDictionary[productsAssembly] = new LicenseService(product, version, UIFrameworkServices.InfoCenterService.ProductNameVersion);
            }

            TrialModeAvailability = new TrialModeAvailability(app);
        }

        public static LicenseValidationResult Validate(Assembly licenseAssembly, out EndUserInformation endUserInformation, out UserLicenseType licenseType)
        {
            bool forceRecurringValidation = false;
            endUserInformation = null;

            // The assembly must have been registered through the constructor first.
            if (!AddingDictionary.ContainsKey(licenseAssembly))
            {
                throw new ArgumentException($"Called assembly is not registered for License service on {typeof(LicenseManager).Name}");
            }
            DateTime? nextOrderDate;
            try
            {
                string existingLicenseKey = AddingDictionary[licenseAssembly].LoadSerialKey();
                LicenseValidationResult licenseValidationResult;
                // With no stored key the result starts as Unset, which sends the flow straight
                // into the prompt loop below.
                if (string.IsNullOrEmpty(existingLicenseKey))
                {
                    licenseValidationResult = RenroRix.ZenlaNia.Common.Licensing.Pojo.LicenseValidationResult.Unset;
                }
                else
                {
                    licenseValidationResult = AddingDictionary[licenseAssembly].Validate(existingLicenseKey, EndUserAction.Login, out forceRecurringValidation, out nextOrderDate, out endUserInformation);
                }

                // Starts as NewKeySwitch so that the loop runs at least once for any result other
                // than Valid.
                DeferActions nextAction = DeferActions.NewKeySwitch;
                // Stops when the result is Valid and the last action was not Exit, or when the
                // last action was Exit while recurring validation was forced.
                while (!(licenseValidationResult == RenroRix.ZenlaNia.Common.Licensing.Pojo.LicenseValidationResult.Valid || nextAction == DeferActions.Exit) || (nextAction == DeferActions.Exit && !forceRecurringValidation))
                {
                    string newLicenseKey;
                    nextAction = AddingDictionary[licenseAssembly].ProcessLicenseValidation(licenseValidationResult, existingLicenseKey, forceRecurringValidation, out newLicenseKey);

                    // Leaves the loop without validating again, keeping the last result and key.
                    if ((nextAction == DeferActions.Exit && forceRecurringValidation) || nextAction == DeferActions.Cancel)
                    {
                        break;
                    }
                    licenseValidationResult = AddingDictionary[licenseAssembly].Validate(newLicenseKey, EndUserAction.Login, out forceRecurringValidation, out nextOrderDate, out endUserInformation);
                    // The new key becomes the current one, so a later save stores the key that was
                    // last validated.
                    existingLicenseKey = newLicenseKey;
                }

                // Saves the key for an expired license or full seats as well as for a valid one,
                // so such a key stays stored.
                if (licenseValidationResult == RenroRix.ZenlaNia.Common.Licensing.Pojo.LicenseValidationResult.Valid
                    || licenseValidationResult == RenroRix.ZenlaNia.Common.Licensing.Pojo.LicenseValidationResult.LicenseExpired
                    || licenseValidationResult == RenroRix.ZenlaNia.Common.Licensing.Pojo.LicenseValidationResult.MaxSeatsLimitReached
                    || licenseValidationResult == RenroRix.ZenlaNia.Common.Licensing.Pojo.LicenseValidationResult.MaxFloatingSeatsLimitReached)
                {
                    AddingDictionary[licenseAssembly].SaveSerialKey(existingLicenseKey);
                }

                // With no end-user information the type falls back to Undefined.
                licenseType = endUserInformation?.LicenseType ?? UserLicenseType.Undefined;
                LicenseValidationResult = licenseValidationResult;
                return licenseValidationResult;
            }
            finally
            {
            }
        }

        public static void AutoUpdateLicenseData(Assembly licenseAssembly, Action<LicenseValidationResult> TriggerMethod)
        {
            // Starts at most one keep-alive thread until StopValidationThreadSafe clears the
            // field.
            if (AutoUpdateLicenseDataThread != null)
            {
                return;
            }
            CloseAutoUpdateLicenseDataThread = false;
            AutoUpdateLicenseDataThread = new Thread(() =>
            {
                // Waits 5 seconds before the first 2-minute sleep.
                Thread.Sleep(TimeSpan.FromSeconds(5));
                while (!CloseAutoUpdateLicenseDataThread)
                {
                    //minutes check
                    int millisecondsDelay = (int)TimeSpan.FromMinutes(UpdateTreashholdMinutes).TotalMilliseconds;
                    try
                    {
                        Thread.Sleep(millisecondsDelay);

                        // Shares the lock with StopValidationThreadSafe, so a stop cannot
                        // interleave with a round that is still validating.
                        lock (etoken)
                        {
                            // Checked again after the sleep, so a stop requested while sleeping
                            // prevents one more KeepAlive call.
                            if (CloseAutoUpdateLicenseDataThread)
                            {
                                return;
                            }

                            var newLicenseKey = AddingDictionary[licenseAssembly].LoadSerialKey();
                            var lLicenseValidationResult = AddingDictionary[licenseAssembly].Validate(newLicenseKey, EndUserAction.KeepAlive, out var forceSync, out var nextOrderDate, out var endUserInformation);

                            if (TriggerMethod != null)
                            {
                                // The callback fires only when the result differs from the stored
                                // one, then the stored value is replaced.
                                if (lLicenseValidationResult != LicenseValidationResult)
                                {
                                    TriggerMethod(lLicenseValidationResult);
                                }
                            }
                            LicenseValidationResult = lLicenseValidationResult;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            });
            AutoUpdateLicenseDataThread.Start();
        }
        public static void AutoUpdateLicenseData(Assembly licenseAssembly)
        {
            // Sends a Logout validation of the stored key on its own thread and discards the
            // result.
            Thread backgroundThread = new Thread(() =>
            {
                AddingDictionary[licenseAssembly].Validate(AddingDictionary[licenseAssembly].LoadSerialKey(), EndUserAction.Logout, out var forceSync, out var nextOrderDate, out var endUserInformation);
            });
            backgroundThread.Start();
        }

        /// <summary>
        /// Lock object shared by the keep-alive rounds and StopValidationThreadSafe.
        /// </summary>
        public static object etoken = new object();
        public static void StopValidationThreadSafe()
        {
            lock (etoken)
            {
                CloseAutoUpdateLicenseDataThread = true;
                // Clearing the field lets a later AutoUpdateLicenseData call start a new thread.
                AutoUpdateLicenseDataThread = null;

                Assembly currentAssembly =
                    Assembly.GetAssembly(typeof(ApplicationMain));
                // Calls the one-argument overload, which logs out the assembly that contains
                // ApplicationMain.
                AutoUpdateLicenseData(currentAssembly);
            }
        }

        public void SaveNewSerialKey(string newLicenseCode, List<Card> cards, bool veiw_async, string failCardLicenseKeyTypeEN, string failCardLicenseKeyTypeCZ)
        {
            // Passes the key, the cards and both failure texts to the trial-mode handler created
            // in the constructor.
            TrialModeAvailability.AcceptSerialCodeForProducts(newLicenseCode, cards, veiw_async, failCardLicenseKeyTypeEN, failCardLicenseKeyTypeCZ);
        }

        public static void LogoutLicenseData()
        {
            Assembly currentAssembly = Assembly.GetAssembly(typeof(ApplicationMain));

            // The dictionary indexer throws KeyNotFoundException if ApplicationMain's assembly was
            // never registered.
            AddingDictionary[currentAssembly].Logout();
        }
    }
}
