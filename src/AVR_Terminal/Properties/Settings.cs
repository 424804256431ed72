/*
 * Holds the terminal's user-scoped settings as typed properties over ApplicationSettingsBase,
 * reached through one synchronized shared instance. Each property reads and writes the base
 * indexer under its own name and unboxes the result to its type. Each default string is converted
 * to that type on first read, so "9600" becomes the int 9600 and "None" becomes Parity.None. Save
 * writes every value back before persisting.
 */
using System.Configuration;
using System.Drawing;
using System.IO.Ports;

namespace AVR_Terminal.Properties
{
	/// <summary>
	/// The user settings of the terminal
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the instance so access from several threads is locked, and every
		/// caller shares this one object through Default.
		/// </summary>
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		public override void Save()
		{
			// Mono saves a setting that was read but never set as blank: set each one first
			foreach(SettingsPropertyValue value in PropertyValues) {
				// Assigning each value to itself loads it and marks it changed, so base.Save also
				// writes values still at their defaults instead of skipping them.
				value.PropertyValue = value.PropertyValue;
			}
			base.Save();
		}

		[UserScopedSetting, DefaultSettingValue("NA")]
		public string ComPort
		{
			// The key string must equal the property name, and the cast must match the declared
			// type, or the read throws.
			get { return (string)this["ComPort"]; }
			set { this["ComPort"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("9600")]
		public int Baud
		{
			get { return (int)this["Baud"]; }
			set { this["Baud"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("Text")]
		public string ConnectMode
		{
			get { return (string)this["ConnectMode"]; }
			set { this["ConnectMode"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("")]
		public string User
		{
			get { return (string)this["User"]; }
			set { this["User"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("")]
		public string MCU
		{
			get { return (string)this["MCU"]; }
			set { this["MCU"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("None")]
		public Parity SerialParity
		{
			get { return (Parity)this["SerialParity"]; }
			set { this["SerialParity"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("One")]
		public StopBits SerialStopBits
		{
			get { return (StopBits)this["SerialStopBits"]; }
			set { this["SerialStopBits"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("8")]
		public int SerialDataBits
		{
			get { return (int)this["SerialDataBits"]; }
			set { this["SerialDataBits"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("None")]
		public Handshake SerialFlow
		{
			get { return (Handshake)this["SerialFlow"]; }
			set { this["SerialFlow"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("127.0.0.1")]
		public string ServerIP
		{
			get { return (string)this["ServerIP"]; }
			set { this["ServerIP"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("2323")]
		public int ServerPort
		{
			get { return (int)this["ServerPort"]; }
			set { this["ServerPort"] = value; }
		}

		/// <summary>
		/// Colour defaults are colour names converted by the Color type converter, so "Black"
		/// becomes Color.Black.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("Black")]
		public Color BackgroundColor
		{
			get { return (Color)this["BackgroundColor"]; }
			set { this["BackgroundColor"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("LimeGreen")]
		public Color FontColor
		{
			get { return (Color)this["FontColor"]; }
			set { this["FontColor"] = value; }
		}
	}
}
