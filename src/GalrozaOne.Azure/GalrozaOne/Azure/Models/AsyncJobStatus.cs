/*
 * Carries a job's completion percentage and status code, each property bound by its attribute to a
 * named key for mapping.
 */
using GalrozaOne.Common;
using GalrozaOne.Common.Cryptography;
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models
{
    public class AsyncJobStatus : MappedObject
    {
        /// <summary>
        /// Typed as double, so fractional progress values are kept.
        /// </summary>
        [MappedPropertyAttribute("percentageComplete")]
        public double PercentageComplete { get; set; }

        [MappedPropertyAttribute("status")]
        public AsyncJobStatusCode Status { get; set; }
    }
}
