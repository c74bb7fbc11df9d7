using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
	/// <summary>
	/// Contains server time
	/// </summary>
	[DataContract]
	public class Time
	{
        /// <summary>
        /// Gets or sets the local time.
        /// </summary>
        /// <value>
        /// The local time.
        /// </value>
		[DataMember(Name="ClientTime")]
		public DateTime ClientTime { get; set; }
        /// <summary>
        /// Gets or sets the server time.
        /// </summary>
        /// <value>
        /// The server time.
        /// </value>
		[DataMember(Name="ServerTime")]
		public DateTime ServerTime { get; set; }
	}
}
