/*
 * Holds statistics keyed by string in Runners, plus a combined Total, and exposes both as data
 * contract members. Equality, hashing and printing follow the record pattern. The copy constructor
 * serves with-expressions. Equals checks the type contract first and then the two fields.
 */
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using System;
using System.Linq;


namespace GalrozaOne.Server.Objects
{
    [DataContract(Name = "AllRunnersStats")]
    public record AllRunnersStats
    {
        /// <summary>
        /// The backing field.
        /// </summary>
        private readonly Dictionary<string, RunnerStats> runners;

        /// <summary>
        /// The backing field.
        /// </summary>
        private readonly RunnerStats total;

        protected AllRunnersStats(AllRunnersStats original)
        {
            // The with-copy shares the same dictionary instance, so changing Runners through a
            // copy also changes the original.
            this.runners = original.runners;
            this.total = original.total;
        }

        [DataMember(Name = "Runners")]
        public Dictionary<string, RunnerStats> Runners { get => runners; init => runners = value; }

        [DataMember(Name = "Total")]
        public RunnerStats Total { get => total; init => total = value; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder("AllRunnersStats");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            // Throws instead of overflowing the stack if printing recurses deeply through nested
            // members.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Runners = ");
            // Dictionary does not override ToString, so this prints the dictionary's type name
            // rather than its entries.
            builder.Append(Runners);
            builder.Append(", Total = ");
            builder.Append(Total);
            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 +
                    EqualityComparer<Dictionary<string, RunnerStats>>.Default.GetHashCode(runners)) * -1521134295 +
                    EqualityComparer<RunnerStats>.Default.GetHashCode(total);
            }
        }

        public virtual bool Equals(AllRunnersStats? other)
        {
            if ((object)this == other)
                return true;
            if ((object)(other) == null)
                return false;
            // Runners match only when both records refer to the same dictionary instance, because
            // Dictionary keeps object equality. Two records whose separate dictionaries hold equal
            // entries are therefore unequal.
            if (EqualityContract == other.EqualityContract
                && EqualityComparer<Dictionary<string, RunnerStats>>.Default.Equals(runners, other.runners)
                && EqualityComparer<RunnerStats>.Default.Equals(total, other.total))
                return true;
            return false;
        }
    }
}
