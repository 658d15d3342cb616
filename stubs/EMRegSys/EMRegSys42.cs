// Stands in for the COM interop assembly Interop.EMRegSys42 of the licence engine (version 4), which
// cannot be had here: the interface IEMRegSys3 with the members RegSys4 calls, ERequestType, and the
// creatable class EMRegSys3Class. The licence engine is a licence server; this stand-in always
// refuses: its state is UNREGISTERED, no feature, run, count or subscription is available, every
// serial or feature registration is refused with a COMException, XML, URLs and strings are empty.
// Nothing (setting, date, file) turns it on.
using System;
using System.Runtime.InteropServices;

namespace Interop.EMRegSys42
{
    public enum ERequestType
    {
        ERT_SERVICE = 0,
        ERT_UPGRADE = 1,
        ERT_PLUGIN = 2
    }

    public interface IEMRegSys3
    {
        string GetUpdateInfoXML();
        string GetNewsXML(ref string lcid, int count);
        string GetAvailableLicenseInfoXML();
        string GetLicenseInfoXML();
        string GetBuildVersion();
        string RequestService(ERequestType requestType);
        string GetNamedFeatureValues(ref string featureName, ref string tagName);
        string GetSubscriptionId();
        string GetSubscriptionCurrency();
        string GetSubscriptionStartDate();
        string GetSubscriptionEndDate();
        string GetSubscriptionQuantityEndDate(ref string number);
        string GetSubscriptionQuantityNumbers();
        string GetSubscriptionQuantityFeatures();
        string GetSubscriptionQuantityPrice(ref double count);

        void PreRegisterSerial(ref string serial, ref string email, out string result);
        void RegisterSerial(ref string serial, out string result);

        double IsNamedLicenseAvailable(ref string licenseName);
        double GetFeatureInfo(ref string feature, ref string info);
        double GetApplicationState();
        double RegisterFeatureUID(ref string featureName, ref string featureUID);
        double IsFeatureAvailable(ref string feature);
        double IsFeatureUIDRegistered(ref string featureName, ref string featureUID);
        double GetNamedFeaturesAvailable(ref string featureName);
        double GetFeatureRunsUsed(ref string featureName);
        double GetNamedFeaturesTotal(ref string featureName);
        double GetFeatureCountTotal(ref string feature);
        double GetFeatureCountAvailable(ref string feature);
        double GetFeatureRunsAvailable(ref string feature);
        double GetFeatureRunsTotal(ref string feature);
        double DecrementFeatureCount(ref string feature, int count);
        double DecrementFeatureRuns(ref string feature, int count);
        double IsSubscriptionActive();
        double GetRemainingSubscriptionDays();
        double GetSubscriptionQuantityTotal();
        double GetSubscriptionQuantityAvailable();
        double IsSubscriptionQuantityRemovable(ref string number);
        double IsSubscriptionQuantityExisting(ref string number);
        double IsSubscriptionQuantityRemoved(ref string number);
        double ReactivateSubscriptionQuantity(ref string number);
        double AddSubscriptionQuantity(ref double count);
        double DecrementSubscriptionQuantity(ref double count);
        double RegisterSubscriptionQuantity(ref string number, ref string name);
        double RemoveSusbscriptionQuantity(ref string number);
        double RemoveSusbscriptionQuantities(string[] numbers);
        double CancelSubscription();
        double ActivateSubscription();
        double GetLicenseStartDate();
        double GetLicenseEndDate();
        double GetRemainingRuntimeDays();
    }

    /// <summary>
    /// The engine that refuses. Stamped answers carry today's stamp (day in the last two digits,
    /// month at 10^6) around the value 0, so the wrapper reads them as UNREGISTERED, false or 0;
    /// plain counters are 0.
    /// </summary>
    public class EMRegSys3Class : IEMRegSys3
    {
        private const string Refused = "Serial not accepted";

        private static double Stamp(int value)
        {
            DateTime now = DateTime.Now;
            return now.Month * 1000000d + value * 100d + now.Day;
        }

        // "No date": year 2001, month 14, day 66 in the date layout (YY MM DD MM DD).
        private static double NoDate()
        {
            return 100000000d + Stamp(0) + 660000d + 1400d;
        }

        public string GetUpdateInfoXML() => string.Empty;
        public string GetNewsXML(ref string lcid, int count) => string.Empty;
        public string GetAvailableLicenseInfoXML() => string.Empty;
        public string GetLicenseInfoXML() => string.Empty;
        public string GetBuildVersion() => string.Empty;
        public string RequestService(ERequestType requestType) => string.Empty;
        public string GetNamedFeatureValues(ref string featureName, ref string tagName) => string.Empty;
        public string GetSubscriptionId() => string.Empty;
        public string GetSubscriptionCurrency() => string.Empty;
        public string GetSubscriptionStartDate() => string.Empty;
        public string GetSubscriptionEndDate() => string.Empty;
        public string GetSubscriptionQuantityEndDate(ref string number) => string.Empty;
        public string GetSubscriptionQuantityNumbers() => string.Empty;
        public string GetSubscriptionQuantityFeatures() => string.Empty;
        public string GetSubscriptionQuantityPrice(ref double count) => string.Empty;

        public void PreRegisterSerial(ref string serial, ref string email, out string result)
        {
            result = string.Empty;
            throw new COMException(Refused);
        }

        public void RegisterSerial(ref string serial, out string result)
        {
            result = string.Empty;
            throw new COMException(Refused);
        }

        public double IsNamedLicenseAvailable(ref string licenseName) => Stamp(0);
        public double GetFeatureInfo(ref string feature, ref string info) => Stamp(0);
        public double GetApplicationState() => Stamp(0);
        public double RegisterFeatureUID(ref string featureName, ref string featureUID) => 0;
        public double IsFeatureAvailable(ref string feature) => Stamp(0);
        public double IsFeatureUIDRegistered(ref string featureName, ref string featureUID) => 0;
        public double GetNamedFeaturesAvailable(ref string featureName) => 0;
        public double GetFeatureRunsUsed(ref string featureName) => 0;
        public double GetNamedFeaturesTotal(ref string featureName) => 0;
        public double GetFeatureCountTotal(ref string feature) => 0;
        public double GetFeatureCountAvailable(ref string feature) => 0;
        public double GetFeatureRunsAvailable(ref string feature) => 0;
        public double GetFeatureRunsTotal(ref string feature) => 0;
        public double DecrementFeatureCount(ref string feature, int count) => 0;
        public double DecrementFeatureRuns(ref string feature, int count) => 0;
        public double IsSubscriptionActive() => Stamp(0);
        public double GetRemainingSubscriptionDays() => Stamp(0);
        public double GetSubscriptionQuantityTotal() => Stamp(0);
        public double GetSubscriptionQuantityAvailable() => Stamp(0);
        public double IsSubscriptionQuantityRemovable(ref string number) => Stamp(0);
        public double IsSubscriptionQuantityExisting(ref string number) => Stamp(0);
        public double IsSubscriptionQuantityRemoved(ref string number) => Stamp(0);
        public double ReactivateSubscriptionQuantity(ref string number) => Stamp(0);
        public double AddSubscriptionQuantity(ref double count) => Stamp(0);
        public double DecrementSubscriptionQuantity(ref double count) => Stamp(0);
        public double RegisterSubscriptionQuantity(ref string number, ref string name) => Stamp(0);
        public double RemoveSusbscriptionQuantity(ref string number) => Stamp(0);
        public double RemoveSusbscriptionQuantities(string[] numbers) => Stamp(0);
        public double CancelSubscription() => Stamp(0);
        public double ActivateSubscription() => Stamp(0);
        public double GetLicenseStartDate() => NoDate();
        public double GetLicenseEndDate() => NoDate();
        public double GetRemainingRuntimeDays() => Stamp(0);
    }
}
