using Microsoft.Win32;
using System.Reflection;

namespace Utility.ModifyRegistry
{
    /// <summary>
    /// Settings kept as strings under HKEY_CURRENT_USER\SOFTWARE\ and the product name in capitals.
    /// </summary>
    public class ModifyRegistry
    {
        private string subKey = @"SOFTWARE\" + typeof(ModifyRegistry).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product.ToUpper();

        public void ReplaceSubkeyString(string oldText, string newText)
        {
            subKey = subKey.Replace(oldText, newText);
        }

        /// <returns>The value as a string, or null where the key or the value is missing</returns>
        public string Read(string KeyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                return key?.GetValue(KeyName)?.ToString();
            }
        }

        public void Write(string KeyName, string Value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                key.SetValue(KeyName, Value);
            }
        }
    }
}
