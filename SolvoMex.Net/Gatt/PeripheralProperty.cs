namespace SolvoMex.Net.Gatt {
    /// <summary>
    /// String constants used as Peripheral properties. See Peripheral::Properties.
    /// </summary>
    public static class PeripheralProperty {
        /// <summary>
        /// Represents the object's connection status.
        /// </summary>
		public static string Status = "Status";
    }
}
