using Microsoft.Win32;

namespace RegistryStorage
{
	/// <summary>
	/// Stores int and string values under HKEY_CURRENT_USER.
	/// </summary>
	internal sealed class RegistryValueStore
	{
		/// <summary>
		/// Writes a registry value with explicit key creation policy.
		/// </summary>
		/// <typeparam name="T">
		/// Registry value type.
		/// </typeparam>
		/// <param name="subKey">
		/// Registry key path.
		/// </param>
		/// <param name="name">
		/// Registry value name.
		/// </param>
		/// <param name="value">
		/// Registry value contents.
		/// </param>
		/// <param name="createIfMissing">
		/// Indicates whether missing keys should be created.
		/// </param>
		/// <returns>
		/// Operational result.
		/// </returns>
		public static bool SetRegistryValue<T>(
			string subKey,
			string name,
			T value,
			bool createIfMissing = false
		)
		{
			// Opened writable because SetValue on a read-only key throws.
			RegistryKey registryKey =
				Registry.CurrentUser.OpenSubKey(subKey, true);

			// Without createIfMissing, a missing key makes the write return false.
			if (registryKey == null &&
				createIfMissing)
			{
				registryKey =
					Registry.CurrentUser.CreateSubKey(subKey);

				if (registryKey == null)
				{
					return false;
				}
			}
			else if (registryKey == null &&
					 createIfMissing == false)
			{
				return false;
			}

			if (typeof(T) == typeof(int))
			{
				registryKey.SetValue(
					name,
					value,
					RegistryValueKind.DWord
				);
			}
			else if (typeof(T) == typeof(string))
			{
				registryKey.SetValue(
					name,
					value,
					RegistryValueKind.String
				);
			}
			else
			{
				// Only int and string are written; the key may already have been created by this
				// point.
				registryKey.Close();
				return false;
			}

			// Closing the key releases its handle and writes the value out.
			registryKey.Close();
			return true;
		}

		/// <summary>
		/// Reads a registry value.
		/// Understands int and string values.
		/// </summary>
		/// <typeparam name="T">
		/// Expected registry value type.
		/// </typeparam>
		/// <param name="subKey">
		/// Registry key path.
		/// </param>
		/// <param name="name">
		/// Registry value name.
		/// </param>
		/// <param name="defaultValue">
		/// Value returned if registry access fails.
		/// </param>
		/// <returns>
		/// Retrieved registry value or default value.
		/// </returns>
		public static T GetRegistryValue<T>(
			string subKey,
			string name,
			T defaultValue
		)
		{
			// The using declaration closes the key on every return path.
			using RegistryKey registryKey =
				Registry.CurrentUser.OpenSubKey(subKey);

			if (registryKey == null)
			{
				return defaultValue;
			}

			if (typeof(T) == typeof(int))
			{
				// GetValue returns the boxed default when the value is absent, so the unbox still
				// yields an int; the detour through object is needed because T cannot be cast from
				// int directly.
				return (T)(object)(int)registryKey.GetValue(
					name,
					defaultValue
				);
			}

			if (typeof(T) == typeof(string))
			{
				return (T)(registryKey.GetValue(
					name,
					defaultValue
				));
			}

			return defaultValue;
		}
	}
}
