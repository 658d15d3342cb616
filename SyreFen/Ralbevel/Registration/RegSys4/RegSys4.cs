/*
 * Wraps a COM licensing component in one process-wide object and turns its raw results into .NET
 * values or exceptions. Most numeric COM results are doubles that pack today's day and month next
 * to a small result field, and a result counts only when both match the local clock; otherwise the
 * method falls back to a default such as false, 0, null or UNREGISTERED. EvaluateCondition
 * rewrites a text condition by calling these same query methods for each keyword it finds, then
 * evaluates the rewritten text with DataTable.Compute. COM and other failures are usually rethrown
 * as RegSys4Exception built from the message text, but the update, news and available-license XML
 * getters return an error string instead. Nested event-argument types, a value wrapper, enums and
 * delegates complete the public surface used for driver search and state reporting.
 */
using System.Runtime.CompilerServices;

namespace Ralbevel.Registration.RegSys4 
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Data;
    using Ralbevel.ClassFactory2;
    using Ralbevel.Registration.RegSys4;
    using Interop.EMRegSys42;
    using System.Text.RegularExpressions;
    using Ralbevel.ApplicationUtils;
    
    /// <summary>
    /// Sealed and with only a private constructor, so Instance is the only way to reach an object,
    /// and every caller shares the single COM field below.
    /// </summary>
    public sealed class RegSys4 : ComObject, IDisposable
    {
        /// <summary>
        /// Set once in the constructor and used by every API method; because the object is a
        /// singleton, all callers in the process go through this one COM reference.
        /// </summary>
        private readonly IEMRegSys3 emregSys;

        /// <summary>
        /// Only SingletonHolder calls this, so the COM object is created the first time Instance is
        /// read. CreateComObject comes from the ComObject base and receives the interface type as
        /// the generic argument and the coclass type as the parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RegSys4()
        {
            emregSys = CreateComObject<IEMRegSys3>(typeof(EMRegSys3Class));
        }

        /// <summary>
        /// Reading this triggers SingletonHolder's static constructor on first use. The runtime
        /// runs a type initializer once, so later reads return the same object; if the constructor
        /// throws, this and every later read raise TypeInitializationException.
        /// </summary>
        public static RegSys4 Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SingletonHolder.instance; }
        }

        /// <summary>
        /// Not cached: each read makes a fresh COM call through GetApplicationState and can throw
        /// RegSys4Exception, so reading it twice may give different states.
        /// </summary>
        public ApplicationState AppState => GetApplicationState();

        /// <summary>
        /// Only calls GC.SuppressFinalize; the COM field is left untouched, and Instance keeps
        /// returning this same object after Dispose.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #region Condition evaluation

        /// <summary>
        /// Turns a text condition into a bool by substituting live licensing values and letting
        /// DataTable.Compute do the logic. Substitution runs in a fixed order: (GET STATE),
        /// ISACTIVE, RUNS, FEATURE, NFEATURE. For example, with 5 runs left, RUNS("x") &gt; 3 AND
        /// ISACTIVE = true becomes 5 &gt; 3 AND True = true before Compute sees it. Only Compute is
        /// guarded by the try block, so a RegSys4Exception from any evaluator during substitution
        /// reaches the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EvaluateCondition(string sCondition)
        {
            // Stays false whenever Compute's result does not parse as a bool. For example, a
            // condition that is only RUNS("x") becomes "5", TryParse fails, and the method returns
            // false.
            bool bConditionEvaluation = false;
            // This table has no columns and is used only as an expression evaluator for Compute.
            DataTable mydt = new DataTable();

            // sCondition must not be null: Trim runs before the try block, so a null argument
            // throws NullReferenceException to the caller. These shortcut checks need no COM call;
            // " true " and "TRUE" both match here, while "<true>" must match exactly, including
            // case.
            if (sCondition.Trim().ToUpper().Equals("TRUE")) return true;
            if (sCondition.Trim().Equals("<true>")) return true;
            if (sCondition.Trim().ToUpper().Equals("FALSE")) return false;
            // The evaluators return this exact text when they cannot read a name, so a condition
            // consisting only of it gives false here instead of reaching Compute.
            if (sCondition.Trim().Equals("Wrong Parameter !")) return false;

            string matchpattern;
            Regex rex;

            // (GET STATE) -> GetApplicationState()
            if (sCondition.Contains("(GET STATE)"))
            {
                // Regex.Replace calls StateEvaluator once per match, so each occurrence of (GET
                // STATE) costs a separate COM call.
                Regex rxState = new Regex(@"\(GET STATE\)");
                MatchEvaluator stateevaluatorCallback = new MatchEvaluator(StateEvaluator);
                sCondition = rxState.Replace(sCondition, stateevaluatorCallback);
                // The state is substituted as an enum name such as @FULL@. Enum names between @
                // are then replaced with their numbers so that Compute sees numeric comparisons,
                // for example (GET STATE) = @FULL@ becomes 9 = 9. This replacement runs only when
                // (GET STATE) occurs in the condition.
                sCondition = StringExtensionsClass.ReplaceEnumNamesWithValues(sCondition, typeof(ApplicationState));
            }

            // ISACTIVE -> IsSubscriptionActive()
            if (sCondition.Contains("ISACTIVE"))
            {
                // The pattern has no word boundary, so ISACTIVE also matches inside a longer
                // token. Each match becomes "True" or "False" from bool.ToString, and each one
                // makes its own IsSubscriptionActive call.
                matchpattern = "ISACTIVE";
                rex = new Regex(matchpattern);
                MatchEvaluator isactiveCallback = new MatchEvaluator(IsActiveEvaluator);
                sCondition = rex.Replace(sCondition, isactiveCallback);
            }

            // RUNS("featurename") -> GetFeatureRunsAvailable("featurename")
            if (sCondition.Contains("RUNS("))
            {
                // The outer parentheses are literal; the quoted name is group 1, which
                // RunsEvaluator reads; the lazy .*? stops at the first closing quote.
                matchpattern = "RUNS\\(\"(.*?)\"\\)";
                // Each RUNS("name") match is replaced by the integer text from
                // GetFeatureRunsAvailable. That method has no day/month check, so the raw count
                // goes straight into the expression.
                rex = new Regex(matchpattern);
                MatchEvaluator runsevaluatorCallback = new MatchEvaluator(RunsEvaluator);
                sCondition = rex.Replace(sCondition, runsevaluatorCallback);
            }

            // FEATURE("featurename") -> IsFeatureAvailable("featurename")
            if (sCondition.Contains("FEATURE("))
            {
                // \b keeps the pattern from matching inside NFEATURE(.
                matchpattern = "\\bFEATURE\\(\"(.*?)\"\\)";
                // Runs before the NFEATURE step, so any NFEATURE( text still present here must be
                // left alone; the \b in the pattern ensures that.
                rex = new Regex(matchpattern);
                MatchEvaluator featureevaluatorCallback = new MatchEvaluator(FeatureEvaluator);
                sCondition = rex.Replace(sCondition, featureevaluatorCallback);
            }

            // NFEATURE("featurename") -> IsNamedLicenseAvailable("featurename")
            if (sCondition.Contains("NFEATURE("))
            {
                // This pattern has no leading word boundary, and the FEATURE step above has
                // already left NFEATURE calls intact. Each match becomes "True" or "False" from
                // IsNamedLicenseAvailable.
                matchpattern = "NFEATURE\\(\"(.*?)\"\\)";
                rex = new Regex(matchpattern);
                MatchEvaluator nfeatureevaluatorCallback = new MatchEvaluator(NFeatureEvaluator);
                sCondition = rex.Replace(sCondition, nfeatureevaluatorCallback);
            }

            // Only expression evaluation is guarded here. Any text left unreplaced, such as an
            // unknown keyword or a name without quotes, makes Compute throw, and the method
            // returns false.
            try
            {
                // An empty filter evaluates the expression once, without row context. The result
                // type follows the expression, so a comparison yields a Boolean and bare
                // arithmetic yields a number.
                object result = mydt.Compute(sCondition, "");
                // The TryParse return value is ignored; a non-boolean result such as a number, or
                // an empty string from DBNull, leaves bConditionEvaluation at false.
                bool.TryParse(result.ToString(), out bConditionEvaluation);
            }
            catch (Exception m_ex)
            {
                // Only the message is traced, at Error level, and the caller just sees false, so a
                // bad condition looks the same as a condition that is false.
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, m_ex.Message);
                bConditionEvaluation = false;
            }

            return bConditionEvaluation;
        }

        /// <summary>
        /// The match is ignored. The state's enum name is wrapped in @ signs so the
        /// ReplaceEnumNamesWithValues step in EvaluateCondition can find and swap it. If the COM
        /// layer reports a value outside the enum, ToString gives digits instead of a name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string StateEvaluator(Match m)
        {
            return "@" + GetApplicationState().ToString() + "@";
        }

        /// <summary>
        /// Ignores the match and returns "True" or "False"; a COM failure throws RegSys4Exception
        /// out through EvaluateCondition.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string IsActiveEvaluator(Match m)
        {
            return IsSubscriptionActive().ToString();
        }

        // Evaluate RUNS - used within EvaluateCondition
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string RunsEvaluator(Match m)
        {
            int i = 0;
            if (m.Groups.Count == 2)
            {
                string strTemp = m.Groups[1].Value;
                i = GetFeatureRunsAvailable(strTemp.ToString());
                return i.ToString();
            }
            else
            {
                return "Wrong Parameter !";
            }
        }

        // Evaulate FEATURE - used within EvaluateCondition
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FeatureEvaluator(Match m)
        {
            {
                bool b = false;
                if (m.Groups.Count == 2)
                {
                    string strTemp = m.Groups[1].Value;
                    b = IsFeatureAvailable(strTemp.ToString());
                }
                else
                {
                    return "Wrong Parameter !";
                }
                return b.ToString();
            }
        }

        // Evaluate NFEATURE - used within EvaluateCondition
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string NFeatureEvaluator(Match m)
        {
            {
                bool b = false;
                if (m.Groups.Count == 2)
                {
                    string strTemp = m.Groups[1].Value;
                    b = IsNamedLicenseAvailable(strTemp.ToString());
                }
                else
                {
                    return "Wrong Parameter !";
                }
                return b.ToString();
            }
        }

        #endregion Condition evaluation

        #region RegSys 4.1 API

        #region Base setup

        /// <summary>
        /// Never throws: any failure returns an error sentence stamped with the current local time,
        /// formatted in the current culture. Callers can only tell it apart from real XML by its
        /// content. Both catch blocks produce the same text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetUpdateInfoXML()
        {
            string result = string.Empty;

            try
            {
                result = emregSys.GetUpdateInfoXML();
            }
            catch (COMException)
            {
                return string.Format("Error while retrieving XML data ({0})", string.Format("{0}", DateTime.Now));
            }
            catch (Exception)
            {
                return string.Format("Error while retrieving XML data ({0})", string.Format("{0}", DateTime.Now));
            }
            return  result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetNewsXML()
        {
            // The LCID of the current translation language, as a decimal string, selects the news
            // language. The COM signature takes it by ref, so a local copy is passed.
            string sLanguage = Ralbevel.Localization.TranslationManager.Instance.CurrentLanguage.LCID.ToString();

            try
            {
                // The COM result is returned as is; like the method above, failures become an
                // error sentence rather than an exception.
                return emregSys.GetNewsXML(ref sLanguage, 3);
            }
            catch (COMException)
            {
                return string.Format("Error while retrieving XML data ({0})", string.Format("{0}", DateTime.Now));
            }
            catch (Exception)
            {
                return string.Format("Error while retrieving XML data ({0})", string.Format("{0}", DateTime.Now));
            }
        }

        /// <summary>
        /// Returns a xml string with all registered licenses and display information
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetAvailableLicenseInfoXML()
        {
            try
            {
                return emregSys.GetAvailableLicenseInfoXML();
            }

            catch (COMException ex)
            {
                return string.Format("Error while retrieving LicenseInfo XML file! {0} {1}", string.Format("{0}", DateTime.Now), ex.Message);
            }

            catch (Exception ex)
            {
                return string.Format("Error while retrieving LicenseInfo XML file! {0} {1}", string.Format("{0}", DateTime.Now), ex.Message);
            }
        }

        /// <summary>
        /// Check if a named license is available
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNamedLicenseAvailable(string sLicenseName)
        {
            // Starts false, so any result whose day/month check fails reads as not available.
            bool nResult = false;

            try
            {
                string sTemp = sLicenseName;
                // The COM call returns a packed double instead of a bool.
                double r = emregSys.IsNamedLicenseAvailable(ref sTemp);
                // Check if feature registration has expired.
                DateTime now = DateTime.Now;
                // Digits 1–2 must equal today's day and digits 7–8 today's month. For example, on
                // day 15 of month 9 a raw value of 9000715 passes: 9000715 % 100 = 15, (9000715 /
                // 1000000) % 100 = 9.000715, truncated to 9. The result field in digits 3–4 then
                // gives (90007.15 % 100) = 7.15, truncated to 7, so the method returns true
                // because 7 > 0.
                if (((int)(r % 100) == now.Day) && (((int)(r / 1000000) % 100) == now.Month))
                {
                    int i = (int)((r / 100) % 100);
                    nResult = i > 0;
                }
            }
            catch (COMException Ex)
            {
                // Only the message text is handed to RegSys4Exception.GetRegSys4Error, so the
                // original exception type and stack are not passed along. The general catch below
                // also catches any other failure and converts it the same way.
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            return nResult;
        }

        /// <summary>
        /// This function returns the URL for the service notifier on the licensing server.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetServiceNotifier()
        {
            // NotifierType.SERVICE is cast to ERequestType by its numeric value 0, so the two
            // enums must keep matching numbers.
            try
            {
                return emregSys.RequestService((ERequestType)NotifierType.SERVICE);
            }
            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
        }

        /// <summary>
        /// This function returns the URL which points to the update installer file on the network.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetUpgradeNotifier()
        {
            try
            {
                // Uses NotifierType.UPGRADE, numeric value 1, as the request type; everything else
                // matches GetServiceNotifier.
                return emregSys.RequestService((ERequestType)NotifierType.UPGRADE);
            }
            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
        }

        /// <summary>
        /// This function returns the URL which points to the plugin installer file on the network.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPluginNotifier()
        {
            try
            {
                // Uses NotifierType.PLUGIN, numeric value 2, as the request type.
                return emregSys.RequestService((ERequestType)NotifierType.PLUGIN);
            }
            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
        }
        

        /// <summary>
        /// This function returns a xml string with all licensing data like current serial numbers with their expiry dates
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLicenseInfoXML()
        {
            // Unlike GetUpdateInfoXML and GetAvailableLicenseInfoXML, failures here throw
            // RegSys4Exception instead of returning error text.
            string sResult = string.Empty;

            try
            {
                sResult = emregSys.GetLicenseInfoXML();
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            return sResult;
        }

        /// <summary>
        /// This function returns the build version of the application.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetBuildVersion()
        {
            string sResult = string.Empty;

            try
            {
                // Returns the COM string unchanged, with the same exception conversion as the
                // other throwing getters.
                sResult = emregSys.GetBuildVersion();
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            return sResult;
        }

        /// <summary>
        /// This function returns quantitative information about a registered feature.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetFeatureInfo(string sFeature)
        {
            // Stays 0 when the day/month check fails, which callers cannot tell apart from a real
            // count of 0.
            int nResult = 0;

            try
            {
                IEMRegSys3 safeinstance = this.emregSys;
                // Passed by ref as the second argument of the COM call, which is why it is a local
                // variable.
                string strTemp = "#";
                DateTime now = DateTime.Now;

                double r = safeinstance.GetFeatureInfo(ref sFeature, ref strTemp);

                // Check if feature registration has expired.
                if (((int)(r % 100) == now.Day) && (((int)(r / 1000000) % 100) == now.Month))
                {
                    // Same layout as IsFeatureAvailable, but the two-digit field from digits 3–4
                    // is returned as is, so results range from 0 to 99.
                    nResult = (int)((r / 100) % 100);
                }
            }
            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            return nResult;
        }

        /// <summary>
        /// Returns the current application state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApplicationState GetApplicationState()
        {
            DateTime dtTest = DateTime.Now;
            // Returned when the day/month check fails, so an unexpected raw value reads as
            // unregistered.
            ApplicationState result = ApplicationState.UNREGISTERED;
            var safeinstance = this.emregSys;

            try
            {
                double r = safeinstance.GetApplicationState();
                if (((int)(r % 100) == dtTest.Day) && (((int)(r / 1000000) % 100) == dtTest.Month))    // Check if feature registration has expired.
                {
                    int v = (int)((r / 100) % 100);
                    // Casting an int to an enum does no range check. Field values 0–20 map to
                    // named states, and 21–99 would produce unnamed values.
                    result = (ApplicationState)v;
                }
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            return result;
        }

        #endregion

        #region Registration

        /// <summary>
        /// This function is used to perform a Web registration. It is used to remotely transmit your information (IP address, serial number, E-Mail address, etc.) to the registration server, which in turn performs a validity check. 
        /// Upon successful validation a public key is encoded and transmitted back to your application. Subsequently it will then automatically decode the key and enter the full feature set in the registry.
        /// Since the application must be restarted after the registration please verify that the program operates correctly by use a call to GetApplicationState() 
        /// the registration; but only if it encounters no errors during registration.You should keep this value with your software for verification to the customer that everything has worked well.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string PreRegisterSerial(string sSerial, string sEmail)
        {
            string nResult = string.Empty;

            try
            {
                // The COM call fills nResult through its out parameter, and that string is what
                // the caller gets back.
                emregSys.PreRegisterSerial(ref sSerial, ref sEmail, out nResult);
                // The state is queried right after pre-registration and the result is discarded.
                // If this query fails, the pre-registration result is lost and the caller gets a
                // RegSys4Exception, rewrapped by the general catch.
                GetApplicationState();
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            return nResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string RegisterSerial(string sSerial)
        {
            string nResult = string.Empty;

            try
            {
                emregSys.RegisterSerial(ref sSerial, out nResult);
                // Same follow-up state query as in PreRegisterSerial: its result is discarded, but
                // a failure here turns the whole call into an exception.
                GetApplicationState();
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            return nResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RegisterFeatureUID(string sFeatureName, string sFeatureUID)
        {
            // This function which is only applicable to certain NetCopy™ license types is used to assign a static 
            // hardware dependant ID to an already active NetCopy™ license. Once the hardware ID is set this ID can 
            // not be changed unless a whitelist of IDs is predefined in LicenseBuilder. 

            double nResult = 0;

            try
            {
                // The feature name and UID are passed by ref to match the COM signature.
                nResult = emregSys.RegisterFeatureUID(ref sFeatureName, ref sFeatureUID);
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            // This result is not date-checked. The raw double is truncated, so only values from
            // 1.0 up to just below 2.0 count as success.
            if ((int)nResult == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This funtion is well... pretty straywardly used to check if you want to use the feature...
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsFeatureAvailable(string sFeature)
        {
            bool nResult = false;
            double r = 0;

            try
            {
                // Result layout and day/month check match IsNamedLicenseAvailable, and any
                // positive field value means the feature is available.
                r = emregSys.IsFeatureAvailable(ref sFeature);

                // Check if feature registration has expired.
                DateTime now = DateTime.Now;

                if (((int)(r % 100) == now.Day) && (((int)(r / 1000000) % 100) == now.Month))
                {
                    int i = (int)((r / 100) % 100);
                    nResult = i > 0;
                }
            }
            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            return nResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsFeatureUIDRegistered(string sFeatureName, string sFeatureUID)
        {
            // This function which is only applicable to NetCopy™ licenses is used to check if a certain UID is registered for a feature or not.

            double nResult = 0;

            try
            {
                // Like RegisterFeatureUID, this result is not date-checked.
                nResult = emregSys.IsFeatureUIDRegistered(ref sFeatureName, ref sFeatureUID);
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            // Truncation means 1.9 also counts as registered, while 0 or 2 do not.
            if ((int)nResult == 1) { return true; }

            return false;

        }

        /// <summary>
        /// Get just ONE named features availible - duplicates an already existing registration (old function - GetRegisteredFeaturesTotal)
        /// </summary>
        /// <param name="sFeatureName"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetNamedFeaturesAvailable(string sFeatureName)
        {
            double nResult = 0;

            try
            {
                // Returns a plain count with no day/month check; the double is truncated toward
                // zero when cast.
                nResult = emregSys.GetNamedFeaturesAvailable(ref sFeatureName);
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            return (int)nResult;
        }

        /// <summary>
        /// this function returns semicolon-separated value of all named features registered with tagname
        /// </summary>
        /// <param name="sFeatureName"></param>
        /// <param name="sTagName"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetNamedFeatureValues(string sFeatureName, string sTagName)
        {
            string nResult = "";

            try
            {
                // The string from the COM layer is returned unchanged; the summary describes it as
                // semicolon-separated.
                nResult = emregSys.GetNamedFeatureValues(ref sFeatureName, ref sTagName);
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            return nResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetFeatureRunsUsed(string sFeatureName)
        {
            double nResult = 0;

            try
            {
                // Returns a plain count with no date check; fractional parts are dropped when cast
                // to int.
                nResult = emregSys.GetFeatureRunsUsed(ref sFeatureName);
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            return (int)nResult;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetNamedFeaturesTotal(string sFeatureName)
        {
            double nResult = 0;

            try
            {
                // Same plain-count handling as GetNamedFeaturesAvailable.
                nResult = emregSys.GetNamedFeaturesTotal(ref sFeatureName);
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            return (int)nResult;
        }

        /// <summary>
        /// This function returns the total count able to run for a certain feature.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetFeatureCountTotal(string feature)
        {
            DateTime currentdate = DateTime.Now;
            double nResult = 0;

            try
            {
                // This family uses a different packing from the state and feature methods: the
                // month sits in digits 4–5 and the fractional part is also checked against the
                // year.
                nResult = emregSys.GetFeatureCountTotal(ref feature);

                // Check if feature registration has expired.
                if ((int)(nResult % 100) == currentdate.Day && ((int)((nResult / (double)1000)) % 100) == currentdate.Month && ((int)((nResult % 1) * 10000) % 10000 - 456) == currentdate.Year)
                {
                    // The hundreds digit alone is the result, so only 0–9 can be returned. For
                    // example, on day 15 of month 9 a value with integer part 9715 passes the day
                    // check (15) and the month check ((int)9.715 % 100 = 9), and (int)97.15 % 10
                    // gives 7. The fraction times 10000, truncated and taken modulo 10000, minus
                    // 456, must also equal the current year.
                    int m = (int)(nResult / (double)100) % 10;
                    return m;
                }

            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            // Reached when any of the three checks fails, so a rejected result and a real zero
            // look the same.
            return 0;
        }


        /// <summary>
        /// This function returns the number of currently available runs for a certain feature.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetFeatureCountAvailable(string feature)
        {
            DateTime currentdate = DateTime.Now;
            double nResult = 0;

            try
            {
                // Same three-part check and single-digit result as GetFeatureCountTotal.
                nResult = emregSys.GetFeatureCountAvailable(ref feature);

                // Check if feature registration has expired.
                if ((int)(nResult % 100) == currentdate.Day &&
                    (int)((nResult / (double)1000)) % 100 == currentdate.Month &&
                    (int)((nResult % 1) * 10000) % 10000 - 456 == currentdate.Year)
                {
                    int m = (int)(nResult / (double)100) % 10;
                    return m;
                }
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            // Returned when any of the day, month or year checks fails.
            return 0;
        }

        /// <summary>
        /// decrements the number of runs for a feature
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]

        public int DecrementFeatureCount(string feature, int count)
        {
            DateTime currentdate = DateTime.Now;
            double nResult = 0;

            try
            {
                // count is passed by value. The returned double is unpacked exactly like
                // GetFeatureCountAvailable's, so the caller gets 0–9, or 0 when the checks fail.
                nResult = emregSys.DecrementFeatureCount(ref feature, count);

                if ((int)(nResult % 100) == currentdate.Day &&
                    (int)((nResult / (double)1000)) % 100 == currentdate.Month &&
                    (int)((nResult % 1) * 10000) % 10000 - 456 == currentdate.Year)
                {
                    int m = (int)(nResult / (double)100) % 10;
                    return m;
                }
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            return 0;

        }

        /// <summary>
        /// This function returns the number of currently available runs for a certain feature.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetFeatureRunsAvailable(string feature)
        {
            int safeinstance;
            // No date check: the raw double is cast to int, which drops any fraction.
            // EvaluateCondition's RUNS keyword relies on this method.
            try { safeinstance = ((int)emregSys.GetFeatureRunsAvailable(ref feature)); }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            return safeinstance;
        }

        /// <summary>
        /// This function returns the total runs for a certain feature.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetFeatureRunsTotal(string feature)
        {
            int safeinstance;
            // Same direct cast as GetFeatureRunsAvailable.
            try { safeinstance = ((int)emregSys.GetFeatureRunsTotal(ref feature)); }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            return safeinstance;
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public int DecrementFeatureRuns(string feature, int count)
        {
            int safeinstance;
            // count goes to the COM call by value, and the returned double is cast straight to
            // int.
            try { safeinstance = ((int)emregSys.DecrementFeatureRuns(ref feature, count)); }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            return safeinstance;
        }

        #endregion

        #region Subscription

        /// <summary>
        /// This function returns true if the subscription (license) is active and false if it is not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSubscriptionActive()
        {
            // The clock is read before the COM call, so a call that crosses midnight can fail the
            // day check.
            DateTime currentdate = DateTime.Now;
            double nResult = 0.0;
            int nActive;

            try
            {
                nResult = emregSys.IsSubscriptionActive();
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            // The day check runs first, then the month check, and either mismatch returns false
            // before the result field is read.
            if ((int)(nResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((nResult / (double)1000000)) % 100 != currentdate.Month)
            {
                return false;
            }

            // Digits 3–4 hold the flag. For example, on day 15 of month 9 a raw value of 9000115
            // gives (90001.15 % 100) = 1.15, truncated to 1, so the subscription counts as active.
            nActive = (int)((nResult / (double)100) % 100);

            // Only exactly 1 counts as active; 0 and any other field value give false.
            return nActive == 1;
        }

        /// <summary>
        /// This function returns the ID (serial number) of the current subscription.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSubscriptionId()
        {
            string nResult = "";

            try
            {
                // The ID string is returned unchanged, with no date check.
                nResult = emregSys.GetSubscriptionId();
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            return nResult;
        }

        /// <summary>
        /// This function returns the currency used for the subscription.
        /// </summary>		
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSubscriptionCurrency()
        {
            string nResult = "";

            try
            {
                // The currency string is returned unchanged, with no date check.
                nResult = emregSys.GetSubscriptionCurrency();
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            return nResult;
        }

        /// <summary>
        /// This function returns the number of days left before license renewal.
        /// </summary>		
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetRemainingSubscriptionDays()
        {
            DateTime currentdate = DateTime.Now;
            double nResult = 0;

            try
            {
                nResult = emregSys.GetRemainingSubscriptionDays();

            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            // Returns 0 both when the checks fail and when the day field really is 0, so callers
            // cannot tell the two apart.
            if ((int)(nResult % 100) != currentdate.Day)
            {
                return 0;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                // Two-digit field, so at most 99 days can be reported.
                int m = (int)(nResult / (double)100) % 100;
                return m;

            }

            return 0;
        }

        /// <summary>
        /// This function returns the start date of the license as a DateTime object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime? GetSubscriptionStartDate()
        {
            string sdt = null;

            try
            {
                // A null string from the COM layer becomes a null result below without trying to
                // parse it.
                sdt = emregSys.GetSubscriptionStartDate();
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            if (sdt != null)
            {
                try
                {
                    // DateTime.Parse uses the current culture, so the same string can parse
                    // differently under different regional settings. Any parse failure is
                    // swallowed and returns null.
                    return DateTime.Parse(sdt);
                }

                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// This function returns the end date of the license as a DateTime object. 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime? GetSubscriptionEndDate()
        {
            string sdt = null;
            try
            {
                // Handled the same way as the start date: null stays null, and unparsable text
                // also becomes null.
                sdt = emregSys.GetSubscriptionEndDate();
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            if (sdt != null)
            {
                try
                {
                    return DateTime.Parse(sdt);
                }

                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// This function returns the number of all quantity subscriptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetSubscriptionQuantityTotal()
        {
            DateTime currentdate = System.DateTime.Now;
            double dResult = 0.0;
            int nResult = 0;

            try
            {
                // The COM call comes first; the day and month checks below run after any exception
                // has already been converted.
                dResult = emregSys.GetSubscriptionQuantityTotal();

            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            if ((int)(dResult % 100) != currentdate.Day)
            {
                return 0;
            }

            if ((int)((dResult / (double)1000000)) % 100 == currentdate.Month)
            {
                // nResult stays 0 when the month check fails, so the method returns 0 in that case
                // as well.
                nResult = (int)(dResult / (double)100) % 100;
            }
            return nResult;
        }

        /// <summary>
        /// This function returns the number of currently available subscriptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetSubscriptionQuantityAvailable()
        {
            DateTime currentdate = DateTime.Now;
            double nResult = 0;
            int safeinstance;

            try
            {
                nResult = emregSys.GetSubscriptionQuantityAvailable();
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            if ((int)(nResult % 100) != currentdate.Day)
            {
                return 0;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                // Same two-digit field as the other quantity values, so the result is 0–99.
                safeinstance = (int)(nResult / (double)100) % 100;
                return safeinstance;
            }
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime? GetSubscriptionQuantityEndDate(string number)
        {
            string sdt = null;

            try
            {
                // The quantity number string is passed by ref to match the COM signature; parsing
                // below follows GetSubscriptionStartDate.
                sdt = emregSys.GetSubscriptionQuantityEndDate(ref number);
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            if (sdt != null)
            {
                try
                {
                    return DateTime.Parse(sdt);
                }

                catch
                {
                    return null;
                }
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSubscriptionQuantityRemovable(string number)
        {
            DateTime currentdate = System.DateTime.Now;
            double nResult = 0;
            int safeinstance;

            try
            {
                nResult = emregSys.IsSubscriptionQuantityRemovable(ref number);
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            if ((int)(nResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                safeinstance = (int)(nResult / (double)100) % 100;
                // The remaining quantity checks share this pattern: day check, then month check,
                // then a flag that must be exactly 1.
                return (safeinstance == 1);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSubscriptionQuantityExisting(string number)
        {
            DateTime currentdate = System.DateTime.Now;
            double nResult = 0;
            int safeinstance;

            try
            {
                nResult = emregSys.IsSubscriptionQuantityExisting(ref number);
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            if ((int)(nResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                safeinstance = (int)(nResult / (double)100) % 100;
                return (safeinstance == 1);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSubscriptionQuantityRemoved(string number)
        {
            DateTime currentdate = System.DateTime.Now;
            double nResult = 0;
            int safeinstance;

            try
            {
                nResult = emregSys.IsSubscriptionQuantityRemoved(ref number);
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            if ((int)(nResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                safeinstance = (int)(nResult / (double)100) % 100;
                return (safeinstance == 1);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ReactivateSubscriptionQuantity(string number)
        {
            DateTime currentdate = System.DateTime.Now;
            double nResult = 0;
            int safeinstance;

            try
            {
                nResult = emregSys.ReactivateSubscriptionQuantity(ref number);
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            if ((int)(nResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                safeinstance = (int)(nResult / (double)100) % 100;
                return (safeinstance == 1);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSubscriptionQuantityNumbers()
        {
            string numbers = "";
            try
            {
                numbers = emregSys.GetSubscriptionQuantityNumbers();
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            return numbers;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSubscriptionQuantityFeatures()
        {
            string sFeatures = "";
            try
            {
                sFeatures = emregSys.GetSubscriptionQuantityFeatures();
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            return sFeatures;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSubscriptionQuantityPrice(int count)
        {
            string sPrice = "";

            try
            {
                // Widened to double because the COM method takes the count by ref as a double; any
                // int converts exactly.
                double dCount = count;
                sPrice = emregSys.GetSubscriptionQuantityPrice(ref dCount);
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            return sPrice;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddSubscriptionQuantity(int count)
        {
            DateTime currentdate = System.DateTime.Now;
            double dResult = 0.0d;
            int nResult = 0;

            try
            {
                double dCount = count;
                // Same int-to-double widening as GetSubscriptionQuantityPrice.
                dResult = emregSys.AddSubscriptionQuantity(ref dCount);
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            if ((int)(dResult % 100) != currentdate.Day)
            {
                return false;
            }

            // nResult is only set when the month matches; otherwise it stays 0 and the method
            // returns false below.
            if ((int)((dResult / (double)1000000)) % 100 == currentdate.Month)
            {
                nResult = (int)((dResult / (double)100) % 100);
            }

            // Only a flag of exactly 1 means success.
            if (nResult == 1)
            {
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DecrementSubscriptionQuantity(int count)
        {
            DateTime currentdate = System.DateTime.Now;
            double dResult = 0.0d;
            int nResult = 0;

            try
            {
                double dCount = count;
                dResult = emregSys.DecrementSubscriptionQuantity(ref dCount);
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            if ((int)(dResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((dResult / (double)1000000)) % 100 == currentdate.Month)
            {
                // Same success rule as AddSubscriptionQuantity: the day and month must match and
                // the flag must be 1.
                nResult = (int)((dResult / (double)100) % 100);
            }

            if (nResult == 1)
            {
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RegisterSubscriptionQuantity(string number, string name)
        {
            DateTime currentdate = System.DateTime.Now;
            double nResult = 0.0;
            int safeinstance;

            try
            {
                // Both strings go by ref to match the COM signature, and the result is a packed
                // double read with the usual flag rule.
                nResult = emregSys.RegisterSubscriptionQuantity(ref number, ref name);
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            if ((int)(nResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                safeinstance = (int)(nResult / (double)100) % 100;
                return (safeinstance == 1);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveSusbscriptionQuantity(string number)
        {
            DateTime currentdate = System.DateTime.Now;
            double nResult = 0;
            int safeinstance;

            try
            {
                // The usual day/month check and flag equal to 1 decide success.
                nResult = emregSys.RemoveSusbscriptionQuantity(ref number);
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            if ((int)(nResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                safeinstance = (int)(nResult / (double)100) % 100;
                return (safeinstance == 1);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveSusbscriptionQuantities(string[] names)
        {
            DateTime currentdate = System.DateTime.Now;
            double nResult = 0;
            int safeinstance;

            // Both null and empty arrays return false without calling the COM layer, so the COM
            // method never sees an empty list from here.
            if (names == null)
            {
                return false;
            }

            if (names.Length <= 0)
            {
                return false;
            }

            try
            {
                // The whole array goes to the COM layer in one call, and the method returns one
                // flag for the batch, not one per name.
                nResult = emregSys.RemoveSusbscriptionQuantities(names);
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            if ((int)(nResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                safeinstance = (int)(nResult / (double)100) % 100;
                return (safeinstance == 1);
            }
            return false;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CancelSusbscription()
        {
            DateTime currentdate = System.DateTime.Now;
            double nResult = 0;
            int safeinstance;

            try
            {
                // Cancel and activate share the quantity methods' rule: day and month must match
                // and the flag must be 1.
                nResult = emregSys.CancelSubscription();
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            if ((int)(nResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                safeinstance = (int)(nResult / (double)100) % 100;
                return (safeinstance == 1);

            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ActivateSusbscription()
        {
            DateTime currentdate = System.DateTime.Now;
            double nResult = 0;
            int safeinstance;

            try
            {
                // Same packed-flag handling as CancelSusbscription.
                nResult = emregSys.ActivateSubscription();
            }
            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }
            if ((int)(nResult % 100) != currentdate.Day)
            {
                return false;
            }

            if ((int)((nResult / (double)1000000)) % 100 == currentdate.Month)
            {
                safeinstance = (int)(nResult / (double)100) % 100;
                return (safeinstance == 1);

            }
            return false;

        }

        #endregion

        #region License

        /// <summary>
        /// This function returns the start date of the license as a DateTime object. If there is no such date, the return value will be Nothing/Null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime? GetLicenseStartDate()
        {
            DateTime sTime = System.DateTime.Now;
            double nResult;
            int day;
            int month;
            int year;
            DateTime? result;

            try
            {
                // A different packing from the state methods. Digits 1–2 hold today's day and 7–8
                // today's month for the check, and the date itself sits in between: month in
                // digits 3–4, day in 5–6, year offset in 9–10.
                nResult = emregSys.GetLicenseStartDate();

                if ((int)(nResult % 100) == sTime.Day && (int)((nResult / 1000000) % 100) == sTime.Month)
                {
                    // For example, on day 15 of month 9 the value yy09030415 yields day (903.0415
                    // % 100) = 3, month (90304.15 % 100) = 4, and year 2000 + yy.
                    day = (int)((nResult / 10000) % 100);
                    month = (int)((nResult / 100) % 100);
                    // Two digits added to 2000 limit the year to 2000–2099.
                    year = 2000 + (int)((nResult / 100000000) % 100);

                    // This exact combination yields null. Month 14 and day 66 are not a valid
                    // date, so new DateTime would throw for them. Any other invalid combination
                    // does throw, and the general catch turns that into a RegSys4Exception.
                    if (year == 2001 && month == 14 && day == 66)
                    {
                        result = null;
                    }
                    else
                    {
                        result = new DateTime(year, month, day);
                    }
                }
                else
                {
                    // A failed day/month check yields null, the same value as the no-date case
                    // above.
                    return null;
                }
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }


            return result;

        }

        /// <summary>
        /// This function returns the end date of the license as a DateTime object. If there is no such date, the return value will be Nothing/Null.
        /// </summary>				
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime? GetLicenseEndDate()
        {
            DateTime sTime = System.DateTime.Now;
            double nResult;
            int day;
            int month;
            int year;
            DateTime? result;

            try
            {
                // Unpacked exactly like GetLicenseStartDate, including the null combination and
                // the exception on any other invalid date.
                nResult = emregSys.GetLicenseEndDate();

                if ((int)(nResult % 100) == sTime.Day && (int)((nResult / (double)1000000) % 100) == sTime.Month)
                {
                    day = (int)((nResult / (double)10000) % 100);
                    month = (int)((nResult / (double)100) % 100);
                    year = 2000 + (int)((nResult / 100000000) % 100);

                    if (year == 2001 && month == 14 && day == 66)
                    {
                        result = null;
                    }
                    else
                    {
                        result = new DateTime(year, month, day);
                    }
                }
                else
                {
                    return null;
                }
            }

            catch (COMException ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            catch (Exception ex)
            {
                throw RegSys4Exception.GetRegSys4Error(ex.Message);
            }

            return result;


        }

        /// <summary>
        /// This function returns the number of remaining runtime days.
        /// </summary>						
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int? GetRemainingRuntimeDays()
        {
            var result = 0;
            DateTime now = DateTime.Now;

            try
            {
                // The day/month check and two-digit field are the same as in IsFeatureAvailable,
                // so the count runs from 0 to 99.
                double r = emregSys.GetRemainingRuntimeDays();
                if ((int)(r % 100) == now.Day && (int)((r / 1000000) % 100) == now.Month)
                {
                    result = (int)((r / 100) % 100);
                }

                // This comparison runs after the field is read, so any raw value above the
                // threshold returns null even if the check passed. Values below it return the
                // field, or 0 when the check fails.
                if (r > 3000000000000)
                {
                    return null;
                }
            }

            catch (COMException Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }
            catch (Exception Ex)
            {
                throw RegSys4Exception.GetRegSys4Error(Ex.Message);
            }

            return result;
        }
        #endregion

        #region Driverportal

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool UploadDriversData()
        {
            bool result = false;

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLocalDriverInfoAsync()
        {
            var result = "";

            return result;
        }


        #endregion

        #endregion


        #region Nested Types

        /// <summary>
        /// Holds the single instance in a nested class, so creation waits until Instance is first
        /// read and is not triggered by touching other static members of RegSys4.
        /// </summary>
        private class SingletonHolder
        {
            /// <summary>
            /// Assigned only in the static constructor below, which the runtime runs once.
            /// </summary>
            internal static readonly RegSys4 instance;

            [MethodImpl(MethodImplOptions.NoInlining)]
            static SingletonHolder()
            {
                instance = new RegSys4();
            }
        }

        /// <summary>
        /// Immutable carrier for a device count, read through DeviceCount.
        /// </summary>
        public class DriverSearchStartEventArgs : EventArgs
        {
            private readonly long lDeviceCount;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DriverSearchStartEventArgs(long lDeviceCount)
            {
                this.lDeviceCount = lDeviceCount;
            }

            public long DeviceCount
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return lDeviceCount; }
            }
        }

        /// <summary>
        /// A mutable box that lets a value of any type be shared by reference. The implicit
        /// conversion lets a wrapper be used where a T is expected.
        /// </summary>
        public class ValueWrapper<T>
        {
            public T Value { get; set; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ValueWrapper()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ValueWrapper(T value)
            {
                this.Value = value;
            }

            /// <summary>
            /// A null wrapper converts to default(T) instead of throwing, so a null
            /// ValueWrapper&lt;bool&gt; reads as false.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator T(ValueWrapper<T> wrapper)
            {
                if (wrapper == null)
                {
                    return default(T);
                }

                return wrapper.Value;
            }
        }

        /// <summary>
        /// Carries progress as a current and end position together with a writable cancel flag.
        /// </summary>
        public class DriverSearchProgressEventArgs : EventArgs
        {
            private readonly long lCurrentPosition;
            private readonly long lEndPosition;
            private readonly ValueWrapper<bool> cancelWrapper;
            private bool bCancel;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DriverSearchProgressEventArgs(long lCurrentPosition, long lEndPosition, ref bool bCancel)
            {
                this.cancelWrapper = new ValueWrapper<bool>(false);
                this.lCurrentPosition = lCurrentPosition;
                this.lEndPosition = lEndPosition;
                // The ref argument is read once, here. Later writes through Cancel change only
                // this field, not the caller's variable.
                this.bCancel = bCancel;
            }

            public long CurrentPosition
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return lCurrentPosition; }
            }

            public long EndPosition
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return lEndPosition; }
            }

            /// <summary>
            /// Reads and writes the copied flag. A handler's change is visible only to code that
            /// reads it back from this same event-args object.
            /// </summary>
            public bool Cancel
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.bCancel; }

                [MethodImpl(MethodImplOptions.NoInlining)]
                set { bCancel = value; }
            }
        }

        /// <summary>
        /// Immutable carrier for the stop result code.
        /// </summary>
        public class DriverSearchStopEventArgs : EventArgs
        {
            private readonly long lResultCode;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DriverSearchStopEventArgs(long resultcode)
            {
                this.lResultCode = resultcode;
            }

            public long ResultCode
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return lResultCode; }
            }
        }

        /// <summary>
        /// Immutable carrier for one device's index, the total count and its info string.
        /// </summary>
        public class DriverSearchDeviceInfoEventArgs : EventArgs
        {
            private readonly long lDeviceIndex;
            private readonly long lDeviceCount;
            private readonly string bstrcDeviceInfo;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DriverSearchDeviceInfoEventArgs(long lDeviceIndex, long lDeviceCount, string bstrcDeviceInfo)
            {
                this.lDeviceIndex = lDeviceIndex;
                this.lDeviceCount = lDeviceCount;
                this.bstrcDeviceInfo = bstrcDeviceInfo;
            }

            public long Index
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return lDeviceIndex; }
            }

            public long DeviceCount
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return lDeviceCount; }
            }

            public string DeviceInfo
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return bstrcDeviceInfo; }
            }
        }

        /// <summary>
        /// The error code is readonly, but ErrorText can be replaced by a handler after
        /// construction.
        /// </summary>
        public class DriverSearchErrorEventArgs : EventArgs
        {
            private readonly long lErrorCode;
            private string bstrcErrorText;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DriverSearchErrorEventArgs(long errorcode, string errortext)
            {
                this.lErrorCode = errorcode;
                this.bstrcErrorText = errortext;
            }

            public long ErrorCode
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return lErrorCode; }
            }

            public string ErrorText
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return bstrcErrorText; }

                [MethodImpl(MethodImplOptions.NoInlining)]
                set { bstrcErrorText = value; }
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Available application states
        /// </summary>
        public enum ApplicationState
        {
            /// <summary>
            /// GetApplicationState casts the unpacked two-digit field straight to this enum, so
            /// these numbers must match what the COM layer reports. Each non-zero state is followed
            /// by its _EXPIRED counterpart at the next number, from 1/2 up to 19/20. The names are
            /// also what (GET STATE) conditions compare against after ReplaceEnumNamesWithValues.
            /// </summary>
            UNREGISTERED = 0,
            FREE_DEMO = 1,
            FREE_DEMO_EXPIRED = 2,
            REGISTERED_DEMO = 3,
            REGISTERED_DEMO_EXPIRED = 4,
            FREE_TRIAL = 5,
            FREE_TRIAL_EXPIRED = 6,
            REGISTERED_TRIAL = 7,
            REGISTERED_TRIAL_EXPIRED = 8,
            FULL = 9,
            FULL_EXPIRED = 10,
            BETA = 11,
            BETA_EXPIRED = 12,
            PURE_FEATURE = 13,
            PURE_FEATURE_EXPIRED = 14,
            SUBSCRIPTION = 15,
            SUBSCRIPTION_EXPIRED = 16,
            PRESS = 17,
            PRESS_EXPIRED = 18,
            PREACTIVATED = 19,
            PREACTIVATED_EXPIRED = 20
        }

        /// <summary>
        /// Cast by numeric value to ERequestType in the three notifier methods, so these values
        /// must stay 0, 1 and 2 in line with the COM enum.
        /// </summary>
        public enum NotifierType : int
        {
            SERVICE = 0,
            UPGRADE = 1,
            PLUGIN = 2
        }

        #region Delegates

        /// <summary>
        /// Unlike the other handlers, this one takes the cancel flag by ref, so a handler can set
        /// it directly for the code that raises the event.
        /// </summary>
        public delegate void DriverSearchCancelEventHandler(object sender, ref bool bCancel);
        public delegate void DriverSearchDeviceInfoEventHandler(object sender, DriverSearchDeviceInfoEventArgs e);
        public delegate void DriverSearchErrorEventHandler(object sender, DriverSearchErrorEventArgs e);
        public delegate void DriverSearchProgressEventHandler(object sender, DriverSearchProgressEventArgs e);
        public delegate void DriverSearchStartEventHandler(object sender, DriverSearchStartEventArgs e);
        public delegate void DriverSearchStopEventHandler(object sender, DriverSearchStopEventArgs e);

        #endregion

        #endregion
    }
}
