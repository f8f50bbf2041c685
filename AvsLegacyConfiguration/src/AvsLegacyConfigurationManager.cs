/*
 * Defines ProductInfo, a plain data holder pairing a product name with a registry path and value,
 * a file path and a flag for whether a library file needs replacing.
 */
using System.Windows.Forms;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Resources;
using AvsLegacyConfiguration.Properties;

namespace AvsLegacyConfiguration
{
    /// <summary>
    /// Describes a product: its registry location and the file path used for legacy support.
    /// </summary>
    public class ProductInfo
    {
        public string ProductName { get; set; }
        public string RegistryPath { get; set; }
        public string RegistryValue { get; set; }
        public string FilePath { get; set; }
        public bool NeedReplaceDll { get; set; }
        /// <summary>
        /// Leaves every string null and NeedReplaceDll false, so callers using this constructor
        /// must set the properties themselves.
        /// </summary>
        public ProductInfo(){}
        public ProductInfo(string aName, string aRegPath, string aRegValue, string aPath, bool replaceDll)
        {
            ProductName = aName;
            RegistryPath = aRegPath;
            RegistryValue = aRegValue;
            FilePath = aPath;
            NeedReplaceDll = replaceDll;
        }
    }

    public class AvsLegacyConfigurationManager
    {
    }
}
