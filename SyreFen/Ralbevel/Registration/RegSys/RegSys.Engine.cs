using System;
using System.Reflection;
using EMRegSysLib;

namespace Ralbevel.Registration.RegSys
{
    public sealed partial class RegSys
    {
        /// <summary>
        /// Creates the engine and reads the product state once, so that IsLocked reflects the
        /// engine's answer from the start. The product code is the entry assembly's description,
        /// the product ID the application names itself by.
        /// </summary>
        private RegSys(int maxFreeDemoDays, int maxRegisteredDemoDays)
        {
            this.maxFreeDemoDays = maxFreeDemoDays;
            this.maxRegisteredDemoDays = maxRegisteredDemoDays;

            Assembly entryAssembly = Assembly.GetEntryAssembly();
            AssemblyDescriptionAttribute description = entryAssembly == null ? null :
                (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(entryAssembly, typeof(AssemblyDescriptionAttribute));
            this.productCode = description != null ? description.Description : string.Empty;

            this.classFactory = new ClassFactory(typeof(EMRegSys7Class));
            this.regSysEngine = (IEMRegSys7)this.classFactory.CreateInstance();

            GetRegState();
        }
    }
}
