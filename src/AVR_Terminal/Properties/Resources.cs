/*
 * Exposes images embedded in the assembly's resources. Each property looks its image up by name
 * through the one shared ResourceManager and casts it to Bitmap on every read.
 */
using System.Drawing;
using System.Resources;

namespace AVR_Terminal.Properties
{
	/// <summary>
	/// The images the terminal loads at run time
	/// </summary>
	internal class Resources
	{
		/// <summary>
		/// The base name must match the embedded resource's full name. A name that is not found
		/// makes GetObject return null, so the getter then returns null.
		/// </summary>
		private static ResourceManager resourceManager = new ResourceManager("AVR_Terminal.Properties.Resources", typeof(Resources).Assembly);

		internal static Bitmap ConnectionText
		{
			get { return (Bitmap)resourceManager.GetObject("ConnectionText"); }
		}

		internal static Bitmap ConnectionHex
		{
			get { return (Bitmap)resourceManager.GetObject("ConnectionHex"); }
		}

		internal static Bitmap ConnectionBinary
		{
			get { return (Bitmap)resourceManager.GetObject("ConnectionBinary"); }
		}

		internal static Bitmap AVR
		{
			get { return (Bitmap)resourceManager.GetObject("AVR"); }
		}

		internal static Bitmap computer_off
		{
			get { return (Bitmap)resourceManager.GetObject("computer_off"); }
		}
	}
}
