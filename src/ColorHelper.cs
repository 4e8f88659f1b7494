/*
 * Converts colors between RGB and hue-saturation-value forms and formats them as hex text. FromRgb
 * and the three-argument FromHsv share one scale: hue in degrees, saturation and value from 0 to
 * 1. The one-argument FromHsv instead walks a fully saturated hue strip in steps of 255. The class
 * keeps no state, so its methods can be called in any order.
 */
#pragma warning disable 1591

namespace Telerik.Windows.Controls.ColorPicker
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	#region Private Classes

	internal class ColorHelper
	{
		private const byte MinColorPart = 0x00;
		private const byte MaxColorPart = 0xff;

		/// <summary>
		/// Maps a position on a hue strip to a saturated color. The input is multiplied by 6, the
		/// quotient by 255 picks one of seven sectors, and the remainder by 255 is the rising
		/// channel, with fallingPart as its complement. For 100, scaledValue is 600, the sector is
		/// 2 and the remainder is 90, giving (0, 255, 90). Any sector past 6 gives black.
		/// </summary>
		public Color FromHsv(double hsvValue)
		{
			double scaledValue = hsvValue;

			scaledValue *= 6;

			byte fallingPart = (byte)(MaxColorPart - (byte)(scaledValue % MaxColorPart));

			int sector = (int)(scaledValue / MaxColorPart);

			switch (sector)
			{
				case 0:
					return Color.FromArgb(MaxColorPart, MaxColorPart, (byte)(scaledValue % MaxColorPart), MinColorPart);
				case 1:
					return Color.FromArgb(MaxColorPart, fallingPart, MaxColorPart, MinColorPart);
				case 2:
					return Color.FromArgb(MaxColorPart, MinColorPart, MaxColorPart, (byte)(scaledValue % MaxColorPart));
				case 3:
					return Color.FromArgb(MaxColorPart, MinColorPart, fallingPart, MaxColorPart);
				case 4:
					return Color.FromArgb(MaxColorPart, (byte)(scaledValue % MaxColorPart), MinColorPart, MaxColorPart);
				case 5:
					return Color.FromArgb(MaxColorPart, MaxColorPart, MinColorPart, fallingPart);
				case 6:
					return Color.FromArgb(MaxColorPart, MaxColorPart, (byte)(scaledValue % MaxColorPart), MinColorPart);
			}

			return Colors.Black;
		}

		/// <summary>
		/// Alpha is dropped, and each channel becomes two uppercase hex digits, so (255, 165, 0)
		/// yields #FFA500.
		/// </summary>
		public string GetHexString(Color color)
		{
			string result = string.Format("#{0}{1}{2}",
                                       color.R.ToString("X2"),
                                       color.G.ToString("X2"),
                                       color.B.ToString("X2"));

			return result;
		}

		public Color FromHsv(double h, double s, double v)
		{
			h = h / 360;
			if (!(s > 0))
			{
				// gray, no color
				byte gray = (byte)(v * 255);
				return Color.FromArgb(255, gray, gray, gray);
			}

			if (h >= 1)
			{
                // h must be < 1
				h = 0;
			}
			// Hue is split into six sectors of 60 degrees: ti picks the sector, v1 is the minimum,
			// v2 falls and v3 rises across the sector, and r is the full value. For h 90, s 1, v
			// 1, h becomes 1.5 and ti is 1, so v2 is 128 and the result is (128, 255, 0).
			h = 6 * h;
			int ti = (int)Math.Floor(h);
			byte v1 = (byte)Math.Round(255 * v * (1 - s));
			byte v2 = (byte)Math.Round(255 * v * (1 - s * (h - ti)));
			byte v3 = (byte)Math.Round(255 * v * (1 - s * (1 - (h - ti))));
			byte r = (byte)Math.Round(255 * v);

			switch (ti)
			{
				case 0:
					return Color.FromArgb(255, r, v3, v1);
				case 1:
					return Color.FromArgb(255, v2, r, v1);
				case 2:
					return Color.FromArgb(255, v1, r, v3);
				case 3:
					return Color.FromArgb(255, v1, v2, r);
				case 4:
					return Color.FromArgb(255, v3, v1, r);
				case 5:
					return Color.FromArgb(255, r, v1, v2);
				default:
					return Color.FromArgb(0, 0, 0, 0);
			}
		}

		public HsvValue FromRgb(Color rgb)
		{
			double var_R = (rgb.R / 255.0);
			double var_G = (rgb.G / 255.0);
			double var_B = (rgb.B / 255.0);

			double var_Max = Math.Max(var_R, Math.Max(var_G, var_B));    // Max. value of RGB
			double var_Min = Math.Min(var_R, Math.Min(var_G, var_B));    // Min. value of RGB

			double H = 0;
			if (var_R == var_Max && var_G >= var_B)
			{
				H = 60 * (var_G - var_B) / (var_Max - var_Min);
			}
			else if (var_R == var_Max && var_G < var_B)
			{
				H = 60 * (var_G - var_B) / (var_Max - var_Min) + 360;
			}
			else if (var_G == var_Max)
			{
				H = 60 * (var_B - var_R) / (var_Max - var_Min) + 120;
			}
			else if (var_B == var_Max)
			{
				H = 60 * (var_R - var_G) / (var_Max - var_Min) + 240;
			}

			double S = (var_Max == 0) ? 0 : 1 - (var_Min / var_Max);

			// For a gray input the max equals the min, so the hue division is 0 over 0 and yields
			// NaN, which is reset to 0 here.
			if (double.IsNaN(H))
			{
				H = 0;
			}

			double V = var_Max;

			return new HsvValue(H, S, V);
		}
	}

	#endregion
}
