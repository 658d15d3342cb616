/*
 * Loads license offers from the version 4 registration system and turns them into
 * LicensePlateViewModel objects for data binding. InitLicenses fetches an XML description and
 * finds its Teasers node. It fills Licenses from that node's children and, when the next sibling
 * is a shopTeaser node, fills Teasers as well. BoughtLicenses and AvailableLicenses are filtered
 * views computed from Licenses each time they are read. Licenses and Teasers must be assigned
 * before InitLicenses runs, because it clears and refills them.
 */
using EMApplication.ViewModels;
using SyreFen.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml;

namespace EMApplication.Tools
{
    /// <summary>
    /// Holds the license and teaser collections that InitLicenses fills.
    /// </summary>
    class LicenseCommands : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Backing list for Licenses; InitLicenses clears and refills it instead of replacing it.
        /// </summary>
        private ObservableCollection<LicensePlateViewModel> m_Licenses;
        private ObservableCollection<LicensePlateViewModel> m_Teasers;

        #endregion Fields

        #region Properties

        public ObservableCollection<LicensePlateViewModel> Licenses
        {
            get { return m_Licenses; }
            set
            {
                // Assigning a new collection raises PropertyChanged for Licenses. Clear and Add on
                // the existing collection only raise the collection's own change events.
                m_Licenses = value;
                this.OnPropertyChanged("Licenses");
            }
        }

        public ObservableCollection<LicensePlateViewModel> BoughtLicenses
        {
            // Each read builds a new collection of the plates whose Bought flag is set. A copy
            // already handed out does not follow later changes to Licenses.
            get { return new ObservableCollection<LicensePlateViewModel>(Licenses.Where(l => l.Bought)); }
            private set
            {
                return;
            }
        }

        public ObservableCollection<LicensePlateViewModel> AvailableLicenses
        {
            // Complement of BoughtLicenses: a fresh collection of the plates not marked Bought,
            // built on every read.
            get { return new ObservableCollection<LicensePlateViewModel>(Licenses.Where(l => !l.Bought)); }
            private set
            {
                return;
            }
        }

        public ObservableCollection<LicensePlateViewModel> Teasers
        {
            get { return m_Teasers; }
            set
            {
                m_Teasers = value;
                this.OnPropertyChanged("Teasers");
            }
        }

        #endregion Properties

        /// <summary>
        /// Only EMRegSysModelVersion4 is acted on. With the default unknown model, or any other
        /// value, the method returns without touching either list.
        /// </summary>
        public void InitLicenses(Ralbevel.ApplicationUtils.EMREGSYSMODEL EMRegSysModel = Ralbevel.ApplicationUtils.EMREGSYSMODEL.EMRegSysModelUnkown)
        {
            string license_string = "";

            if (EMRegSysModel == Ralbevel.ApplicationUtils.EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                Ralbevel.Registration.RegSys4.RegSys4 regSys4 = (Ralbevel.Registration.RegSys4.RegSys4)Ralbevel.Registration.RegSys4.RegSys4.Instance;
                try
                {
                    if (Ralbevel.Registration.RegSys4.RegSys4.Instance != null)
                        license_string = regSys4.GetAvailableLicenseInfoXML();
                }
                catch (Exception e)
                {
                    // If fetching the XML fails, the error is traced as Critical and the method
                    // returns before clearing, so the existing plates stay in place.
                    Ralbevel.ApplicationUtils.AppHelper.Instance.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, e.Message);
                    return;
                }
                Licenses.Clear(); // Delete current list
                Teasers.Clear();

                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver set, LoadXml does not fetch external DTDs or entities
                    // referenced by the received text.
                    doc.XmlResolver = null;
                    doc.LoadXml(license_string);
                    XmlNode teasers_root = doc.DocumentElement;
                    // Follows first children down from the document element until it reaches a
                    // node named Teasers. If no such node exists, the walk stops at the first node
                    // with no children, and that node's children (none) are parsed.
                    while (teasers_root.Name != "Teasers" && teasers_root.HasChildNodes)
                    {
                        teasers_root = teasers_root.FirstChild; // Fast forward to teasers node (no matter what root node is..!)
                    }

                    XmlNodeList licenses = teasers_root.ChildNodes;
                    for (int i = 0; i < licenses.Count; i++)
                    {
                        var license = licenses[i];

                        // The second argument is true only for the last entry: with three entries,
                        // indices 0 and 1 pass false and index 2 passes true.
                        LicensePlateViewModel plate = new LicensePlateViewModel(i, i + 1 == licenses.Count);
                        string licenseTag = "";
                        string id = null; string price = null, buyLink = null;
                        string infoLink = null;
                        string description = "";
                        string condition = "";
                        XmlNodeList fields = license.ChildNodes;
                        for (int j = 0; j < fields.Count; j++)
                        {
                            var field = fields[j];
                            if (field.LocalName == "visible")
                            {
                                id = field.InnerText;
                            }
                            else if (field.LocalName == "name")
                            {
                                string name = field.InnerText;
                            }
                            else if (field.LocalName == "InfoLink")
                            {
                                infoLink = field.InnerText;
                            }
                            else if (field.LocalName == "requestinfo")
                            {
                                // Builds the name of the element that holds the price. For
                                // example, requestinfo "pro" means a later sibling named
                                // request_pro supplies the price. The requestinfo element must
                                // come before that element, because fields are read in document
                                // order.
                                licenseTag = "request_" + field.InnerText;
                            }
                            else if (field.LocalName == licenseTag)
                            {
                                price = field.InnerText;
                            }
                            else if (field.LocalName == "description")
                            {
                                description = field.InnerText;
                            }
                            else if (field.LocalName == "parameteradd")
                            {
                                // The parameteradd element supplies the buy link.
                                buyLink = field.InnerText;
                            }
                            else if (field.LocalName == "price")
                            {
                                // The element named price holds a condition expression, not the
                                // displayed price. It is evaluated below to set the plate's
                                // visibility.
                                condition = field.InnerText;
                            }
                        }
                        plate.Id = id;
                        plate.Name = "license_" + id.ToString();
                        plate.InfoLink = infoLink;
                        // When no request_ element supplied a price, or it was blank, the
                        // description text is shown as the price.
                        if (String.IsNullOrWhiteSpace(price)) { price = description; }
                        plate.Price = price;
                        plate.BuyLink = buyLink;
                        // A blank or missing condition leaves Visibilty at whatever value the
                        // plate was constructed with.
                        if (!String.IsNullOrWhiteSpace(condition))
                        {
                            plate.Visibilty = regSys4.EvaluateCondition(condition);
                        }
                        this.Licenses.Add(plate);
                    }
                    // Shop teasers are read only from the element directly after the Teasers node,
                    // and only when that element is named shopTeaser.
                    teasers_root = teasers_root.NextSibling;
                    if (teasers_root.Name == "shopTeaser")
                    {
                        XmlNodeList tlicenses = teasers_root.ChildNodes;
                        for (int i = 0; i < tlicenses.Count; i++)
                        {
                            var license = tlicenses[i];

                            // Same field mapping as the license loop above, but the results go
                            // into Teasers.
                            LicensePlateViewModel plate = new LicensePlateViewModel(i, i + 1 == tlicenses.Count);
                            string licenseTag = "";
                            string id = null; string price = null, buyLink = null;
                            string infoLink = null;
                            string description = "";
                            // Starts as null here rather than an empty string. Both are treated
                            // the same by the IsNullOrWhiteSpace check below.
                            string condition = null;
                            XmlNodeList fields = license.ChildNodes;
                            for (int j = 0; j < fields.Count; j++)
                            {
                                var field = fields[j];
                                if (field.LocalName == "visible")
                                {
                                    id = field.InnerText;
                                }
                                else if (field.LocalName == "name")
                                {
                                    string name = field.InnerText;
                                }
                                else if (field.LocalName == "InfoLink")
                                {
                                    infoLink = field.InnerText;
                                }
                                else if (field.LocalName == "requestinfo")
                                {
                                    licenseTag = "request_" + field.InnerText;
                                }
                                else if (field.LocalName == licenseTag)
                                {
                                    price = field.InnerText;
                                }
                                else if (field.LocalName == "description")
                                {
                                    description = field.InnerText;
                                }
                                else if (field.LocalName == "parameteradd")
                                {
                                    buyLink = field.InnerText;
                                }
                                else if (field.LocalName == "price")
                                {
                                    condition = field.InnerText;
                                }
                            }
                            plate.Id = id;
                            plate.Name = "license_" + id.ToString();
                            plate.InfoLink = infoLink;
                            if (String.IsNullOrWhiteSpace(price)) { price = description; }
                            plate.Price = price;
                            plate.BuyLink = buyLink;
                            if (!String.IsNullOrWhiteSpace(condition))
                            {
                                plate.Visibilty = regSys4.EvaluateCondition(condition);
                            }
                            Teasers.Add(plate);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any parse or evaluation error is traced as Error and ends parsing. Plates
                    // already added before the error stay in Licenses and Teasers.
                    Ralbevel.ApplicationUtils.AppHelper.Instance.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, e.Message);
                }
            }
        }
    }
}
