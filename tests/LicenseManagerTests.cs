/*
 * Tests how LicenseManager validates, saves serial keys onto cards, and how a Card accepts an
 * add-in type. Each test builds a new dynamic assembly and registers it through a new
 * LicenseManager. This way the registry that managers share has no earlier entry for it. StoredKey
 * writes a serial key for the test product through LicenseService and writes the earlier value
 * back on dispose, so no key change outlives a test.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Autodesk.Revit.UI;
using RenroRix.ZenlaNia.Common.Licensing;
using RenroRix.ZenlaNia.Common.Licensing.Pojo;
using Xunit;

namespace RenroRix.ZenlaNia.Tests
{
    public class LicenseManagerTests
    {
        private const string Product = "RenroRix.ZenlaNia.Tests";

        [Theory]
        [InlineData(null, LicenseValidationResult.Unset)]
        [InlineData("AAAA-BBBB-CCCC-DDDD", LicenseValidationResult.Refused)]
        public void Validate_IsRefusedWithoutLicenseTypeAndKeepsTheStoredKey(string storedKey, LicenseValidationResult expected)
        {
            Assembly assembly = Register(out _);
            // The using block puts the earlier key back even when an assertion throws.
            using (StoredKey key = new StoredKey(storedKey))
            {
                LicenseValidationResult result = LicenseManager.Validate(assembly, out EndUserInformation endUser, out UserLicenseType licenseType);

                Assert.Equal(expected, result);
                Assert.False(LicenseValidationResultHelper.IsContinuable(result));
                Assert.Null(endUser);
                Assert.Equal(UserLicenseType.Undefined, licenseType);
                Assert.Equal(storedKey, key.Load());
            }
        }

        [Fact]
        public void Validate_ThrowsForAnAssemblyNeverRegistered()
        {
            // Registering another assembly first makes sure the registry exists, whatever ran before.
            Register(out _);

            // The new assembly never went through a LicenseManager constructor, so Validate finds
            // no registry entry for it and must throw ArgumentException.
            Assert.Throws<ArgumentException>(() => LicenseManager.Validate(NewAssembly(), out _, out _));
        }

        [Fact]
        public void SaveNewSerialKey_MarksEveryCardFailed()
        {
            Register(out LicenseManager manager);
            // One card already has a status and one has none, so the check covers both overwriting
            // and setting StatusLine.
            List<Card> cards = new List<Card> { new Card { StatusLine = "Active" }, new Card() };

            // The test only bears out that every card's StatusLine ends up as the status string
            // passed here.
            manager.SaveNewSerialKey("AAAA-BBBB-CCCC-DDDD", cards, false, "Refused", "Refused");

            Assert.All(cards, card => Assert.Equal("Refused", card.StatusLine));
        }

        [Fact]
        public void AddinType_TakesTheCommandAndRefusesOtherTypes()
        {
            Card card = new Card { AddinType = typeof(뀄.뀇) };

            Assert.Throws<ArgumentException>(() => card.AddinType = typeof(string));
            Assert.Equal(typeof(뀄.뀇), card.AddinType);
        }

        // Each test registers an assembly of its own, so the registry that LicenseManager shares
        // between instances holds nothing for it, whatever ran before.
        private static Assembly Register(out LicenseManager manager)
        {
            Assembly assembly = NewAssembly();
            manager = new LicenseManager(Product, new UIControlledApplication(), assembly);
            return assembly;
        }

        private static Assembly NewAssembly()
        {
            // The "N" format gives 32 hex digits with no dashes, so every call yields a name that
            // no registry can already hold.
            AssemblyName name = new AssemblyName("LicenseManagerTests" + Guid.NewGuid().ToString("N")) { Version = new Version(1, 0, 0) };
            // Run access builds an in-memory assembly that is never saved to disk.
            return AssemblyBuilder.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
        }

        // Stores a key for the test product and puts back the one stored before.
        private sealed class StoredKey : IDisposable
        {
            /// <summary>
            /// It uses the same Product as the managers, so the key it stores belongs to the
            /// product the tests register under.
            /// </summary>
            private readonly LicenseService service = new LicenseService(Product, "1.0.0", string.Empty);
            private readonly string previous;

            public StoredKey(string key)
            {
                // The key is read before it is overwritten so that Dispose can restore it, null
                // included.
                previous = service.LoadSerialKey();
                service.SaveSerialKey(key);
            }

            public string Load()
            {
                return service.LoadSerialKey();
            }

            public void Dispose()
            {
                service.SaveSerialKey(previous);
            }
        }
    }
}
