using System.Linq;
using Microsoft.Win32;

namespace TaldaDor.Common.Model
{
    /// <summary>
    /// Provides utility methods to simplify Registry key operations.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// Opens a subkey if it exists, or creates a new subkey if it does not.
        /// </summary>
        /// <param name="reg">The parent registry key.</param>
        /// <param name="name">The name of the subkey.</param>
        /// <returns>The opened or newly created subkey.</returns>
        public static RegistryKey OpenOrCreate(this RegistryKey reg, string name)
        {
            // Only direct children are compared. A nested name such as "A\B" never matches, so it
            // goes to CreateSubKey, which opens the key if it exists and creates any missing
            // levels.
            if (reg.GetSubKeyNames().Contains(name))
            {
                return reg.OpenSubKey(name, true);
            }
            return reg.CreateSubKey(name);
        }
    }
}
