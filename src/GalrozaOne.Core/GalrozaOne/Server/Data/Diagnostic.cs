using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Computation diagnostic info
    /// </summary>
    [DataContract]
    public class Diagnostic
    {
        /// <summary>
        /// URL when checking magic word
        /// </summary>
        public const string MagicWordUrl = "m";
        /// <summary>
        /// URL when getting A+1
        /// </summary>
        public const string GetAddOneUrl = "a";
        /// <summary>
        /// Magic word header
        /// </summary>
        public const string MagicWordHeader = "X-GalrozaOne-M";
        /// <summary>
        /// Get A+1 header
        /// </summary>
        public const string GetAddOneHeader = "X-GalrozaOne-A";

        /// <summary>
        /// Gets or sets the magic word.
        /// </summary>
        /// <value>
        /// The magic word.
        /// </value>
        [DataMember(Name = "MagicWord", EmitDefaultValue = false)]
        public string MagicWord { get; set; }
        /// <summary>
        /// Gets or sets the verb.
        /// </summary>
        /// <value>
        /// The verb.
        /// </value>
        [DataMember(Name = "Verb", EmitDefaultValue = false)]
        public string Verb { get; set; }
        /// <summary>
        /// Gets or sets the A.
        /// </summary>
        /// <value>
        /// The A.
        /// </value>
        [DataMember(Name = "A", EmitDefaultValue = false)]
        public int? A { get; set; }
        /// <summary>
        /// Gets or sets the A plus 1.
        /// </summary>
        /// <value>
        /// The A plus 1.
        /// </value>
        [DataMember(Name = "APlus1", EmitDefaultValue = false)]
        public int? APlus1 { get; set; }

        /// <summary>
        /// Creates the specified magic word.
        /// </summary>
        /// <param name="magicWord">The magic word.</param>
        /// <param name="a">A.</param>
        /// <returns></returns>
        public static Diagnostic Create(string magicWord, int a)
        {
            return new Diagnostic { MagicWord = magicWord, A = a };
        }

        /// <summary>
        /// Computes this instance.
        /// </summary>
        /// <returns></returns>
        public Diagnostic Compute()
        {
            // A is nullable, so if A is null then APlus1 is null as well. For example, A = 4 gives
            // APlus1 = 5. MagicWord and Verb are echoed back so the caller can match them in
            // Check.
            return new Diagnostic { APlus1 = A + 1, MagicWord = MagicWord, Verb = Verb };
        }

        /// <summary>
        /// Checks the specified magic word.
        /// </summary>
        /// <param name="magicWord">The magic word.</param>
        /// <param name="a">a.</param>
        /// <param name="verb">The verb.</param>
        /// <returns></returns>
        public bool Check(string magicWord, int a, string verb)
        {
            // Both sides add one the same way, so this check agrees with Compute. If a is
            // int.MaxValue, both sides wrap in the default unchecked context. If APlus1 is null,
            // the comparison is false.
            return MagicWord == magicWord && APlus1 == a + 1 && Verb == verb;
        }
    }
}
