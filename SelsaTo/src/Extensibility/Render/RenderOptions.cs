namespace SelsaTo.Extensibility.Render
{
    /// <summary> Wrapper class for the optional setting used when rendering. </summary>
    public static class RenderOptions
	{
        /// <summary> Factor by which the playback speed is altered, 1 by default. </summary>
		public static double RealtimeFactor
		{
			// Read by the playback speed box and changed only through this property.
			get
			{
				return m_realtimeFactor;
			}
            set
            {
                m_realtimeFactor = value;
            }
		}
			/// <summary>
			/// Static, so one factor is shared by all documents and windows.
			/// </summary>
			private static double m_realtimeFactor = 1.0;
	}
}
