using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SelsaTo
{
    /// <summary>
    /// Util class for accessing the Melnevex registry keys.
    /// </summary>
    public class RegistryUtils
    {
        // These constants must match those of the Updater for the plugin updating mechanism to work.
        //
        private const string REGISTRY_SUBKEY64 = @"Software\Melnevex\DraneMex\";
        /// <summary>
        /// Legacy product key, read only as a fallback source when migrating values into the
        /// current key.
        /// </summary>
        private const string REGISTRY_SUBKEY64_DYNAMICS = @"Software\Melnevex\DynamicsForSpaceClaim\";
        /// <summary>
        /// Explicit WOW64 path, so a 64-bit process can reach values an older 32-bit install wrote.
        /// </summary>
        private const string REGISTRY_SUBKEY32 = @"Software\Wow6432Node\Melnevex\DynamicsForSpaceClaim\";
        /// <summary>
        /// Full paths carry the hive prefix because Registry.GetValue and SetValue parse the hive
        /// from the name; the SUBKEY forms are relative to LocalMachine for OpenSubKey.
        /// </summary>
        private const string REGISTRY_KEY64 = @"HKEY_LOCAL_MACHINE\" + REGISTRY_SUBKEY64;
        private const string REGISTRY_KEY64_DYNAMICS = @"HKEY_LOCAL_MACHINE\" + REGISTRY_SUBKEY64_DYNAMICS;
        private const string REGISTRY_KEY32 = @"HKEY_LOCAL_MACHINE\" + REGISTRY_SUBKEY32;
        /// <summary>
        /// keyDir values such as this are appended directly to a base path ending in a backslash,
        /// so they carry their own trailing backslash and no leading one.
        /// </summary>
        public const string UPDATER_REGISTRY_SUBKEY = @"Updater\";
        public const string REGISTRY_INSTALLATION_PATH = "InstallationPath";
        public const string REGISTRY_SUBKEY_SCRIPTING = "Scripting\\";

        /// <summary>
        /// In case the install was done using the Merged installer, the installation directory of this process is a
        /// 64-bit (TIP3D) installation directory, and the communication with the Updater binary is done using the
        /// registry key HKEY_LOCAL_MACHINE/Software/Melnevex/(Dynamics/Momentum)ForSpaceClaim/Updater/InstallationPath,
        /// which has a value of something equivalent to
        /// C:\Program Files\SpaceClaim\Addins\DynamicsForSpaceClaim\Updater\UpdateGUI\Melnevex.Updater.exe.
        /// In most cases however, the keys were set in a 32-bit registry directory, namely the KEY32 above. If we were
        /// to get a 64-bit sub-key that didn't exist, Windows defaults to just get the 32-bit registry key instead, 
        /// which then is default behaviour. We therefore need to check in the KEY32 if the key-value is null, and if
        /// it isn't and we're a 64-bit process, update the registry key value in KEY64. If all that works we remove
        /// the value from KEY32, and if the parent directory has no more directories or values in it we'll remove it
        /// entirely as well.
        /// 
        /// Seeing as this migration was added to support the move to Momentum, we knew that the registry data to be
        /// migrated we fine as-is (meaning that it is the AppID and password needed for the update, which doesn't change
        /// between Dynamics -> Momentum). This method is therefore only called when the requested key is AppID or
        /// Password.
        /// </summary>
        /// <param name="valueName">The name of the key to get.</param>
        /// <param name="keyDir">Optional directory where the key is placed, default is in REGISTRY_KEY64/32.</param>
        /// <returns>The string value in the requested key name.</returns>
        public static object GetAndMigrateRegistryValue_32_to_64(string valueName, string keyDir = "")
        {
            // The current key is checked first, so once migrated the legacy value is never
            // consulted again even if it reappears.
            var keyValue = Registry.GetValue(REGISTRY_KEY64 + keyDir, valueName, null);
            if (keyValue == null)
            {
                // The key wasn't available in the 64-bit partition of the registry, so we check if this is the install
                // partition after a 64-bit install.
                keyValue = Registry.GetValue(REGISTRY_KEY32 + keyDir, valueName, null);
                // A 32-bit process would write back into the same WOW64 location it just read
                // from, so migration only runs in a 64-bit process; a 32-bit process still returns
                // the value found.
                if (keyValue != null && Environment.Is64BitProcess)
                {
                    // Migrate value to 64-bit install in registry
                    if (SetRegistryValue(valueName, (string)keyValue, keyDir))
                    {
                        // Remove the value from the registry, this is overwritten at any normal install.
                        var registryKey32 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGISTRY_SUBKEY32 + keyDir, true);
                        if (registryKey32 != null)
                        {
                            // throwOnMissingValue is false, so a value already removed by another
                            // process is not an error.
                            registryKey32.DeleteValue(valueName, false);

                            // If this was the last value and there are no subkeys, delete the key entirely.
                            if (registryKey32.GetSubKeyNames().Length == 0 && registryKey32.GetValueNames().Length == 0)
                            {
                                // Removing the emptied key leaves no empty legacy node behind;
                                // DeleteSubKey with false ignores a key that has already gone.
                                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(REGISTRY_SUBKEY32 + keyDir, false);
                            }
                        }
                    }
                }
            }

            // The value read from the legacy location is returned whether or not migration
            // succeeded; null means neither location had it.
            return keyValue;
        }

        /// <summary>
        /// Gets the given key value, and migrates it from the DynamicsForSpaceClaim to the DraneMex key directory.
        /// </summary>
        /// <param name="valueName">The name of the key to get.</param>
        /// <param name="keyDir">Optional directory where the key is placed, default is in REGISTRY_KEY64/32.</param>
        /// <returns>The string value in the requested key name.</returns>
        public static object GetAndMigrateRegistryValue_Dynamics_to_Momentum(string valueName, string keyDir = "")
        {
            // Same pattern as the 32-to-64 migration, but the fallback is the legacy product key
            // under the same 64-bit view.
            object keyValue = Registry.GetValue(REGISTRY_KEY64 + keyDir, valueName, null);
            if (keyValue == null)
            {
                // The key wasn't available in the 64-bit partition of the (top-level) registry, so we check in what 
                // could be a leftover from an install of Dynamics.
                keyValue = Registry.GetValue(REGISTRY_KEY64_DYNAMICS + keyDir, valueName, null);
                // A 32-bit process on a 64-bit OS would write back into the same WOW64 location it
                // just read from, so migration is skipped there; the value found is still returned.
                if (keyValue != null && (Environment.Is64BitProcess || !Environment.Is64BitOperatingSystem))
                {
                    // Migrate value to (original though) install in registry
                    if (SetRegistryValue(valueName, (string)keyValue, keyDir))
                    {
                        // Remove the value from the registry, this is overwritten at any normal install.
                        var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGISTRY_SUBKEY64_DYNAMICS + keyDir, true);
                        if (registryKey != null)
                        {
                            // Deletion runs only after a successful write, so the value is never
                            // lost.
                            registryKey.DeleteValue(valueName, false);

                            // If this was the last value and there are no subkeys, delete the key entirely.
                            if (registryKey.GetSubKeyNames().Length == 0 && registryKey.GetValueNames().Length == 0)
                            {
                                // Deletes the legacy key only when nothing else remains in it.
                                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(REGISTRY_SUBKEY64_DYNAMICS + keyDir, false);
                            }
                        }
                    }
                }
            }

            return keyValue;
        }

        /// <summary>
        /// Get the value of the key with the given name, in REGISTRY_KEY64 or the 32 counterpart, depending OS/process.
        /// </summary>
        /// <param name="valueName">The name of the key to get.</param>
        /// <param name="keyDir">Optional directory where the key is placed, default is in REGISTRY_KEY64/32.</param>
        /// <returns>The string value in the requested key name.</returns>
        public static object GetRegistryValue(string valueName, string keyDir = "")
        {
            // The 64-bit path is used in a 64-bit process or on a 32-bit OS; only a 32-bit process
            // on a 64-bit OS reads the WOW64 path explicitly.
            if (Environment.Is64BitProcess || !Environment.Is64BitOperatingSystem)
            {
                return Registry.GetValue(REGISTRY_KEY64 + keyDir, valueName, null);
            }
            else
            {
                return Registry.GetValue(REGISTRY_KEY32 + keyDir, valueName, null);
            }
        }

        /// <summary>
        /// Sets a value in the key with the given name, with the given value.
        /// </summary>
        /// <param name="valueName">The name of the key to set.</param>
        /// <param name="value">The string value to set for the key name.</param>
        /// <param name="keyDir">Optional directory where the key is placed, default is in REGISTRY_KEY64/32.</param>
        /// <returns>True if the key name was successfully set to the string value, false otherwise.</returns>
        public static bool SetRegistryValue(string valueName, string value, string keyDir = "")
        {
            // Any failure, such as missing write rights to HKLM, is reported as false rather than
            // thrown.
            try
            {
                if (Environment.Is64BitProcess || !Environment.Is64BitOperatingSystem)
                {
                    // SetValue creates missing keys along the path.
                    Registry.SetValue(REGISTRY_KEY64 + keyDir, valueName, value);
                }
                else
                {
                    Registry.SetValue(REGISTRY_KEY32 + keyDir, valueName, value);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if the requested key exists, and is not empty.
        /// </summary>
        /// <param name="valueName">The name of the key to check.</param>
        /// <param name="keyDir">Optional directory where the key is placed, default is in REGISTRY_KEY64/32.</param>
        /// <returns>True if the key exists and isn't empty, false otherwise.</returns>
        public static bool HasRegistryValue(string valueName, string keyDir = "")
        {
            // A value of any non-string type is treated as absent.
            string registryKeyValue = GetRegistryValue(valueName, keyDir) as string;
            // IsNullOrWhiteSpace also rejects null, so a value that is empty or only whitespace
            // counts as missing.
            return (registryKeyValue != null && !string.IsNullOrWhiteSpace(registryKeyValue));
        }

        /// <summary>
        /// Delete a value from the registry.
        /// This is used to clean up the license registry keys and replicates the behaviour of the plugin deactivation.
        /// </summary>
        /// <param name="valueName">The name of the key to check.</param>
        /// <param name="keyDir">Optional directory where the key is placed, default is in REGISTRY_KEY64/32.</param>
        /// <returns>True if the key was successfully deleted, false otherwise.</returns>
        public static bool DeleteRegistryValue(string valueName, string keyDir = "")
        {
            try
            {
                Microsoft.Win32.RegistryKey registryKey;
                // This uses the same 64/32 choice as GetRegistryValue, so it deletes from the
                // location reads come from.
                if (Environment.Is64BitProcess || !Environment.Is64BitOperatingSystem)
                {
                    registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGISTRY_SUBKEY64 + keyDir, true);
                }
                else
                {
                    registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGISTRY_SUBKEY32 + keyDir, true);
                }
                if (registryKey != null)
                {
                    registryKey.DeleteValue(valueName, false);
                }
                // A missing key or value also returns true, since the goal is absence rather than
                // an actual removal.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
