// Stand-in for the maker's licensing library (its serial code check); the licence server always refuses.
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.UI;
using RenroRix.ZenlaNia.Common.Licensing.Pojo;

namespace RenroRix.ZenlaNia.Common.Licensing
{
    public class TrialModeAvailability
    {
        public TrialModeAvailability(UIControlledApplication application)
        {
        }

        public void AcceptSerialCodeForProducts(string code, List<Card> cards, bool viewAsync, string failTextEN, string failTextCZ)
        {
            if (LicenseServer.Ask(code, EndUserAction.Login) == LicenseValidationResult.Refused)
            {
                string failText = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "cs" ? failTextCZ : failTextEN;
                foreach (Card card in cards)
                {
                    card.StatusLine = failText;
                }
            }
        }
    }
}
