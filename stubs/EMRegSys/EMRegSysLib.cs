// Stands in for the COM interop assembly EMRegSysLib of the legacy licence engine, which cannot be
// had here: the interface IEMRegSys7 with the members RegSys calls, ERequestType, and the creatable
// class EMRegSys7Class. The licence engine is a licence server; this stand-in always refuses: the
// product state is unregistered with no demo days, every serial is invalid, there are no update days
// or feature flags, and news, update XML and URLs are empty. Nothing (setting, date, file) turns it on.
using System;

namespace EMRegSysLib
{
    public enum ERequestType
    {
        ERT_SERVICE = 0,
        ERT_UPGRADE = 1,
        ERT_PLUGIN = 2
    }

    public interface IEMRegSys7
    {
        double GetProductStateEx(ref string productCode, int maxFreeDemoDays, int maxRegisteredDemoDays);
        double GetRemainingUpdateDays(ref string productCode);
        int GetMaxDemoDays(ref string productCode, int maxFreeDemoDays);
        int GetProductRemainigDemoDays(ref string productCode, int maxFreeDemoDays, int maxRegisteredDemoDays);
        double RegisterProduct(ref string serial, ref string productCode);
        string GetUpdateURL(ref string productCode);
        string RequestService(ref string productCode, ERequestType requestType);
        double GetFeatureFlags(ref string productCode);
        string GetUpdateInfoXML(ref string name, ref string path);
        string GetNewsXML(ref string productCode, ref string locale, int count);
    }

    /// <summary>
    /// The engine that refuses. State and registration answers carry today's stamp (day in the last
    /// two digits, month at 10^3, year + 456 in the first four decimals) around the state digit 0,
    /// which the wrapper reads as unregistered and as an invalid serial.
    /// </summary>
    public class EMRegSys7Class : IEMRegSys7
    {
        private static double Stamp(int digit)
        {
            DateTime now = DateTime.Now;
            // The half keeps the four decimals from rounding down to year + 455.
            return now.Month * 1000 + digit * 100 + now.Day + (now.Year + 456 + 0.5) / 10000d;
        }

        public double GetProductStateEx(ref string productCode, int maxFreeDemoDays, int maxRegisteredDemoDays) => Stamp(0);
        public double GetRemainingUpdateDays(ref string productCode) => DateTime.Now.Month * DateTime.Now.Day * 1000d;
        public int GetMaxDemoDays(ref string productCode, int maxFreeDemoDays) => 0;
        public int GetProductRemainigDemoDays(ref string productCode, int maxFreeDemoDays, int maxRegisteredDemoDays) => 0;
        public double RegisterProduct(ref string serial, ref string productCode) => Stamp(0);
        public string GetUpdateURL(ref string productCode) => string.Empty;
        public string RequestService(ref string productCode, ERequestType requestType) => string.Empty;
        public double GetFeatureFlags(ref string productCode) => 0;
        public string GetUpdateInfoXML(ref string name, ref string path) => string.Empty;
        public string GetNewsXML(ref string productCode, ref string locale, int count) => string.Empty;
    }
}
