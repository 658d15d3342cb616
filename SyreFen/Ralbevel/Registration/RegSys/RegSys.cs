/*
 * Wraps a COM registration engine behind one shared instance that reports licence state, demo and
 * update day counts, update and news XML, notifier addresses and feature flags. Most public
 * properties pass through to a private helper on every read, and each helper calls the engine with
 * the stored product code, so those values are not cached. The exception is the registration
 * state: each RegState read writes it into a field, and IsLocked reads that field later. Engine
 * results that encode a state count only when date digits inside the returned number match today;
 * otherwise a fallback state or key type is reported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;
using System.Xml.XPath;
using EMRegSysLib;
using Microsoft.Win32;

namespace Ralbevel.Registration.RegSys
{
    public sealed partial class RegSys : Ralbevel.ClassFactory2.ComObject, IDisposable
    {
        /// <summary>
        /// Every engine call made through this field passes productCode by reference.
        /// </summary>
        private IEMRegSys7 regSysEngine;
        /// <summary>
        /// GetRegState rewrites this on every call, so reading RegState or RemainingUpdateDays
        /// refreshes what IsLocked sees.
        /// </summary>
        private RegStates currentRegState;
        private Ralbevel.ClassFactory2.ComObject.ClassFactory classFactory;
        private string productCode;
        /// <summary>
        /// Both demo limits are passed to the engine for state and remaining-day queries. When both
        /// are zero or below, status digit 0 gives UNREGISTERED instead of FREEDEMO_EXPIRED.
        /// </summary>
        private int maxFreeDemoDays;
        private int maxRegisteredDemoDays;

        /// <summary>
        /// SingletonHolder's static constructor builds the instance on first access, with both demo
        /// limits set to -1.
        /// </summary>
        public static RegSys Instance
        {
            get
            {
                return SingletonHolder.instance;
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public int RemainingUpdateDays
        {
            get
            {
                return GetRemainingUpdateDays();
            }
        }

        public int MaxFreeDemoDays
        {
            get
            {
                return maxFreeDemoDays;
            }
        }

        public int MaxRegisteredDemoDays
        {
            get
            {
                return maxRegisteredDemoDays;
            }
        }

        /// <summary>
        /// Each read queries the engine again and overwrites the cached state that IsLocked uses.
        /// </summary>
        public RegStates RegState
        {
            get
            {
                return GetRegState();
            }
        }

        public int OverallDemoDays
        {
            get
            {
                return GetOverallDemoDays();
            }
        }

        public int RemainingDemoDays
        {
            get
            {
                return GetRemainingDemoDays();
            }
        }

        public string UpdateUrl
        {
            get
            {
                return ReadUpdateUrl();
            }
        }

        public UpdateInfo GetUpdateInfo
        {
            get
            {
                return ReadUpdateInfo();
            }
        }

        public string ServiceNotifierUrl
        {
            get
            {
                return GetServiceNotifierUrl();
            }
        }

        public string UpgradeNotifierUrl
        {
            get
            {
                return GetUpgradeNotifierUrl();
            }
        }

        public string PluginNotifierUrl
        {
            get
            {
                return GetPluginNotifierUrl();
            }
        }

        public double FeatureFlags
        {
            get
            {
                return GetFeatureFlags();
            }
        }

        /// <summary>
        /// Reads the state cached by the constructor or the last RegState call and does not query
        /// the engine. Only the three usable states unlock.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                if (currentRegState == RegStates.REGISTERED)
                    return false;

                if (currentRegState == RegStates.FREEDEMO)
                    return false;

                if (currentRegState == RegStates.REGISTEREDDEMO)
                    return false;

                return true;
            }
        }

        public string GetUpdateInfoXML()
        {
            return RequestUpdateInfoXml();
        }

        public string GetNewsXML()
        {
            return RequestNewsXml();
        }

        /// <summary>
        /// Requests and parses the news XML again on every read and wraps the selected elements in
        /// their default collection view; a parse error from XElement.Parse reaches the caller.
        /// </summary>
        public ICollectionView News
        {
            get
            {
                string newsXml = RequestNewsXml();
                XElement root = XElement.Parse(newsXml);
                IEnumerable<XElement> items = root.XPathSelectElement("").Elements("");
                return CollectionViewSource.GetDefaultView(items);
            }
        }

        private RegStates GetRegState()
        {
            // Today's date is taken once, so all three checks compare against the same moment.
            DateTime dtToday = DateTime.Now;
            // Preset so that every failed date check below returns and caches FREEDEMO_EXPIRED.
            this.currentRegState = RegStates.FREEDEMO_EXPIRED;

            double prodstate = regSysEngine.GetProductStateEx(ref productCode, maxFreeDemoDays, maxRegisteredDemoDays);

            // The engine result must carry today's date: the integer part mod 100 is the day, the
            // thousands mod 100 the month, and the first four decimals minus 456 the year. For
            // example, 3407.xxxx on 7 March passes the day check (3407 % 100 = 7) and the month
            // check (3407 / 1000 = 3).
            if (dtToday.Day != (int)prodstate % 100)
                return this.currentRegState;

            if (dtToday.Month != (int)(prodstate / 1000) % 100)
                return this.currentRegState;

            if (((int)(prodstate % 1 * 10000)) % 10000 - 456 != dtToday.Year)
                return this.currentRegState;

            // The hundreds digit of the integer part is the status; for 3407 it is 4, giving
            // REGISTERED.
            int b = (int)(prodstate / 100) % 10;

            // Digit 4 or above means registered, 3 a running registered demo, 2 an expired one and
            // 1 a free demo. A lower digit gives UNREGISTERED only when neither demo limit is
            // positive.
            if (b >= 4)
                this.currentRegState = RegStates.REGISTERED;
            else if (b == 3)
                this.currentRegState = RegStates.REGISTEREDDEMO;
            else if (b == 2)
                this.currentRegState = RegStates.REGISTEREDDEMO_EXPIRED;
            else if (b == 1)
                this.currentRegState = RegStates.FREEDEMO;
            else if (maxFreeDemoDays <= 0 && maxRegisteredDemoDays <= 0)
                this.currentRegState = RegStates.UNREGISTERED;
            else
                this.currentRegState = RegStates.FREEDEMO_EXPIRED;

            return this.currentRegState;
        }

        private int GetRemainingUpdateDays()
        {
            int ret_val = 0;

            DateTime dtToday = DateTime.Now;

            // Reading RegState re-queries the engine and refreshes the cached state; any state
            // other than REGISTERED yields -1.
            RegStates regstate = RegState;

            if (regstate != RegStates.REGISTERED)
            {
                return -1;
            }

            double prodstate = regSysEngine.GetRemainingUpdateDays(ref productCode);

            // The thousands part must equal month times day. On 7 March a result of 21045 passes
            // (21045 / 1000 = 21 = 3 * 7) and gives 45 remaining days, while a mismatch gives 0.
            if ( ((int)(prodstate / 1000)) == dtToday.Month * dtToday.Day)
            {
                ret_val = (int)(prodstate % 1000);
            }
            else
            {
                ret_val = 0;
            }

            return ret_val;
        }

        private int GetOverallDemoDays()
        {
          // Only the free demo limit is passed here, unlike the remaining-days query.
          return regSysEngine.GetMaxDemoDays(ref productCode, maxFreeDemoDays);
        }

        private int GetRemainingDemoDays()
        {
            return regSysEngine.GetProductRemainigDemoDays(ref productCode, maxFreeDemoDays, maxRegisteredDemoDays);
        }

        public RegSys.KeyType registerSerial(string sSerial)
        {
            // A serial of any length other than 34 is rejected without calling the engine.
            if (sSerial.Length != 34)
            {
                return RegSys.KeyType.INVALID;
            }

            double dbProductState = regSysEngine.RegisterProduct(ref sSerial, ref productCode);

            // This exact value from the engine is reported as an offline result before any date
            // check.
            if (dbProductState == 45657.798365)
            {
                return RegSys.KeyType.UNKOWN_BECAUSE_OFFLINE;
            }

            DateTime dtToday = DateTime.Now;
            // These are the same date checks as GetRegState; any mismatch makes the key INVALID.
            if ((int)dbProductState % 100 != dtToday.Day)
            {
                return RegSys.KeyType.INVALID;
            }

            if ((int)(dbProductState / 1000) % 100 != dtToday.Month)
            {
                return RegSys.KeyType.INVALID;
            }

            if (((int)(dbProductState % 1 * 10000)) % 10000 - 456 != dtToday.Year)
            {
                return RegSys.KeyType.INVALID;
            }

            // The hundreds digit picks the key type, but KeyType values differ from these digits:
            // digit 5 maps to FULLKEY, whose value is 1. Digits 0, 2, 4, 6, 8 and 9 fall through
            // to INVALID.
            if ((int)(dbProductState / 100) % 10 == 5)
            {
                return RegSys.KeyType.FULLKEY;
            }
            else if ((int)(dbProductState / 100) % 10 == 7)
            {
                return RegSys.KeyType.PLUGINKEY;
            }
            else if ((int)(dbProductState / 100) % 10 == 3)
            {
                return RegSys.KeyType.ALREADYDEMO;
            }
            else if ((int)(dbProductState / 100) % 10 == 1)
            {
                return RegSys.KeyType.DEMOKEY;
            }
            else
            {
                return RegSys.KeyType.INVALID;
            }
        }
        
        private string ReadUpdateUrl()
        {
            try
            {
                // If the engine call throws, the message is traced and a fixed fallback address is
                // returned instead.
                return regSysEngine.GetUpdateURL(ref productCode);
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return "http://www.regsys.net/updates/updateinfo.xml";
        }

        private string GetServiceNotifierUrl()
        {
            // The three notifier getters differ only in the request type passed to RequestService.
            return regSysEngine.RequestService(ref productCode, EMRegSysLib.ERequestType.ERT_SERVICE);
        }

        private string GetUpgradeNotifierUrl()
        {
            return regSysEngine.RequestService(ref productCode, EMRegSysLib.ERequestType.ERT_UPGRADE);
        }

        private string GetPluginNotifierUrl()
        {
            return regSysEngine.RequestService(ref productCode, EMRegSysLib.ERequestType.ERT_PLUGIN);
        }

        private double GetFeatureFlags()
        {
            // The engine's flag value is returned unchanged as a double.
            double dblCount = regSysEngine.GetFeatureFlags(ref productCode);
            return dblCount;
        }

        private string RequestUpdateInfoXml()
        {
            try
            {
                // An empty name and path are passed by reference to the engine.
                string name = string.Empty;
                string path = string.Empty;
                return regSysEngine.GetUpdateInfoXML(ref name, ref path);
            }
            catch (Exception ex)
            {
                // A failure is shown in a message box prefixed with the managed thread id, and the
                // fallback string below is returned instead of the exception being rethrown.
                System.Windows.Forms.MessageBox.Show(String.Concat(System.Threading.Thread.CurrentThread.ManagedThreadId, ": ", ex.ToString()));
            }

            return String.Format("<{0} />", String.Format("", DateTime.Now));
        }
        
        private UpdateInfo ReadUpdateInfo()
        {
            try
            {
                // Request failures are already handled inside RequestUpdateInfoXml, so the catch
                // below covers parsing and lookup and returns null. A missing element yields an
                // empty UpdateInfo instead.
                string xtemp = RequestUpdateInfoXml();
                System.Xml.Linq.XElement root = System.Xml.Linq.XElement.Parse(xtemp);
                System.Xml.Linq.XElement x = root.XPathSelectElement("");
                if (x != null)
                {
                    string version = "";

                    // Each missing child element becomes an empty string.
                    if (x.Element("version") != null)
                        version = x.Element("version").Value;

                    string xdes = (x.Element("description") != null ? x.Element("description").Value : "");

                    string xurl = (x.Element("url") != null ? x.Element("url").Value : "");
                    string xvarid = (x.Element("varid") != null ? x.Element("varid").Value : "");

                    // varid fills Name and url fills DownloadUri, following the constructor's
                    // parameter order of version, description, name, uri.
                    return new UpdateInfo(version, xdes, xvarid, xurl);
                }
                else
                    return new UpdateInfo();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            return null;
        }

        private string RequestNewsXml()
        {
            string sLocale;

            // The UI culture's LCID is sent as a decimal string, such as 1033.
            sLocale = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID.ToString();

            try
            {
                // A failure uses the same message box and fallback as RequestUpdateInfoXml.
                return regSysEngine.GetNewsXML(ref productCode, ref sLocale, 3);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(String.Concat(System.Threading.Thread.CurrentThread.ManagedThreadId, ": ", ex.ToString()));
            }

            return String.Format("<{0} />", String.Format("", DateTime.Now));
        }

        private class SingletonHolder
        {
            internal static readonly RegSys instance;

            /// <summary>
            /// The static constructor runs once, before the instance field is first read, so only
            /// one RegSys is created per application domain.
            /// </summary>
            static SingletonHolder()
            {
                instance = new RegSys(-1, -1);
            }
        }

        /// <summary>
        /// INVALID also covers a wrong serial length and failed date checks; UNKOWN_BECAUSE_OFFLINE
        /// comes only from the engine's offline value.
        /// </summary>
        public enum KeyType
        {
            DEMOKEY = 0,
            FULLKEY = 1,
            INVALID = 2,
            ALREADYDEMO = 3,
            PLUGINKEY = 4,
            UNKOWN_BECAUSE_OFFLINE = 5,
        }

        public enum NotifierType
        {
            SERVICE = 0,
            UPGRADE = 1,
            PLUGIN = 2,
        }

        /// <summary>
        /// The declared order does not follow the engine's status digits; GetRegState maps each
        /// digit to one of these members.
        /// </summary>
        public enum RegStates
        {
            REGISTERED = 0,
            REGISTEREDDEMO = 1,
            FREEDEMO = 2,
            FREEDEMO_EXPIRED = 3,
            REGISTEREDDEMO_EXPIRED = 4,
            UNREGISTERED = 5,
        }
    }
}
