namespace Telerik.Windows.Controls.ColorPicker
{
	/// <summary>
	/// A colour as hue (0-360), saturation and value (0-1).
	/// </summary>
	public struct HsvValue
	{
		/// <summary>
		/// The call to this() is needed before a struct constructor can assign its auto-properties.
		/// </summary>
		public HsvValue(double h, double s, double v)
			: this()
		{
			H = h;
			S = s;
			V = v;
		}

		public double H { get; set; }

		public double S { get; set; }

		public double V { get; set; }
	}
}
